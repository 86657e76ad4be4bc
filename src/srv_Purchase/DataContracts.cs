/*
 * Data shapes in which only ResponseObject gets members here: an Ok flag, a Messages string and a
 * string Value.
 */
namespace Lanlanix.BrivoTia.srv_Purchase {

    public partial class Message { }

    public partial class Factura { }

    public partial class ResponseObject {
        public bool Ok { get; set; }
        public string Messages { get; set; }
        public string Value { get; set; }
    }
}
