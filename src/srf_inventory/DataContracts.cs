namespace Lanlanix.BrivoTia.srf_inventory {

    public partial class Message { }

    public partial class InventarioPrd { }

    public partial class Criterio { }

    public partial class ResponseObject { }
}
