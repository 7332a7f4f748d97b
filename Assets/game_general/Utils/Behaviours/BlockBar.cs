/*
 * A row of image blocks, one per possible action. Setting maxActions clones blocks from the prefab
 * or destroys them from the end. The first activeActions blocks show activeSprite and the rest
 * show inactiveSprite. Clicking a block pushes its 1-based number on click.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace game_general.Utils.Behaviours {
  public class BlockBar : MonoBehaviour {
    [SerializeField, NotNull] Image blockPrefab;
    [SerializeField, NotNull] Sprite activeSprite, inactiveSprite;

    readonly List<Image> blocks = new List<Image>();
    readonly Subject<int> _click = new Subject<int>();
    public IObservable<int> click => _click;
    long _activeActions;

    public uint maxActions {
      get { return (uint) blocks.Count; }
      set {
        while (blocks.Count < value) {
          // Captured before Add, so the first block pushes 1, the second 2, and so on.
          var number = blocks.Count + 1;
          var block = blockPrefab.clone(parent: transform);
          block.gameObject.SetActive(true);
          block.gameObject.uiClick().subscribe(_ => _click.push(number));
          blocks.Add(block);
        }
        while (blocks.Count > value) {
          Destroy(blocks[blocks.Count - 1].gameObject);
          blocks.RemoveAt(blocks.Count - 1);
        }
        refresh();
      }
    }

    public long activeActions {
      get { return _activeActions; }
      set { _activeActions = value; refresh(); }
    }

    void refresh() {
      // With 5 blocks and activeActions 3, blocks 0 to 2 are active; a negative value marks none,
      // and a value above the count marks all.
      for (var i = 0; i < blocks.Count; i++) blocks[i].sprite = i < _activeActions ? activeSprite : inactiveSprite;
    }
  }
}
