/*
 * Holds connection settings: the server plus the store department id, key and pin code, which are
 * the same three values the LoginRequestBody constructor takes.
 */
using System;

namespace Clients.SailPlay.Models
{
    public class SailPlayConfig
    {
        #region Basic
        public String Server { get; set; }
        public String StoreDepartmentKey { get; set; }
        public String StoreDepartmentId { get; set; }
        public String PinCode { get; set; }
        #endregion
    }
}
