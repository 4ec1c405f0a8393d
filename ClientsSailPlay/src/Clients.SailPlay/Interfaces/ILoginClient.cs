/*
 * Contract for obtaining a SailPlay token; Authenticator calls Login before every request.
 */
namespace Clients.SailPlay.Interfaces;

using Models;
using ResponceContent;
using RestSharp;

public interface ILoginClient
{
    SailPlayConfig SailPlayConfig { get; }
    RestResponse<LoginResponceContent> Login();
}
