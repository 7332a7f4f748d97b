// Stand-in for the Destructible 2D plug-in: the destructible component and its split event; nothing is cut or split here.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Destructible2D {
  public class D2dDestructible : MonoBehaviour {
    [Serializable] public class DestructibleListEvent : UnityEvent<List<D2dDestructible>> { }
    public DestructibleListEvent OnEndSplit = new DestructibleListEvent();
  }
}
