// Stand-in for .NET Framework's System.Runtime.Remoting.RemotingException, which .NET 10 lacks:
// iikoFront calls its plug-ins across a remoting boundary and throws it when that call fails.
namespace System.Runtime.Remoting
{
    /// <summary>
    /// A remoting call failed.
    /// </summary>
    public class RemotingException : SystemException
    {
    }
}
