// Stand-in for com.beltelor.LORVARELLib.GyroInput: the gyroscope background offset; there is no gyroscope here, it holds its switch.
namespace com.beltelor.LORVARELLib.GyroInput {
  public class GyroOffset {
    public static readonly GyroOffset instance = new GyroOffset();
    public bool enabled { get; set; }
  }
}
