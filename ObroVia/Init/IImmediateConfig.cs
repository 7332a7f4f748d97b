/*
 * An empty marker interface: it declares no members for implementers to supply.
 */
namespace com.beltelor.ObroVia.Init {
  public interface IImmediateConfig { }
}
