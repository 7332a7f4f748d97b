// Stand-in for the cakeslice Outline Effect plug-in: the outline component (nothing is drawn).
using UnityEngine;

namespace cakeslice {
  public class Outline : MonoBehaviour { }
}
