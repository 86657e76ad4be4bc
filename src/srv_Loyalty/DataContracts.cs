namespace Lanlanix.BrivoTia.srv_Loyalty {

    public partial class Message { }

    public partial class ClienteCon { }

    public partial class ClienteReg { }

    public partial class Criterio { }

    public partial class ResponseObject { }
}
