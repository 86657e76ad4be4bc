/*
 * Data shapes: Criterio holds an array of InfoArticulo, each pairing an Articulo string with three
 * float discount fields, and ResponseObject reports an Ok flag, a Messages string and a string
 * Value.
 */
namespace Lanlanix.BrivoTia.srv_Discount {

    public partial class Message { }

    public partial class ResponseObject {
        public bool Ok { get; set; }
        public string Messages { get; set; }
        public string Value { get; set; }
    }

    public partial class Criterio {
        public InfoArticulo[] ListaArticulos { get; set; }
    }

    public partial class InfoArticulo {
        public string Articulo { get; set; }
        public float DescConvenio { get; set; }
        public float DescCorporativo { get; set; }
        public float DescProveedor { get; set; }
    }
}
