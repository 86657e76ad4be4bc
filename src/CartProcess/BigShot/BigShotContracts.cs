/*
 * Declares two empty classes, user and codigoPromocion.
 */
namespace Lanlanix.BrivoTia.CartProcess.BigShot
{
  public class user { }

  public class codigoPromocion { }
}
