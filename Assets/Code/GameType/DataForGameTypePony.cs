/*
 * Game-type data that additionally references the pony customization screen prefab.
 */
using Assets.Code.Screens;

namespace Assets.Code.GameType {
  public class DataForGameTypePony : DataForGameType {
    public PonyCustomizeScreen ponyScreenPrefab;
  }
}
