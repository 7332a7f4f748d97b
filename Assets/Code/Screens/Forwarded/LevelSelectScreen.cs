/*
 * Wraps a level-select MonoBehaviour as a screen. createScreen ignores its event stream, world,
 * camera and mouse arguments and returns an Init that treats every level-button click on the
 * serialized panel as a level start and exposes the backing GameObject.
 */
using System;
using AdvancedInspector;
using Assets.Code.Models;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.ScreenElements;
using Assets.Code.UI;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Data;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Functional;
using DG.Tweening;
using UnityEngine;

namespace Assets.Code.Screens.Forwarded
{
    [AdvancedInspector(true)]
    public class LevelSelectScreen: ScreenBehaviour
    {
        #region Screen

        [SerializeField] protected LevelSelectPanelBase levelSelectPanel;

        /// <summary>
        /// Virtual so that LevelSelectScreenAdvanced can return its own Init, which needs the
        /// arguments this version ignores.
        /// </summary>
        public virtual Init createScreen(com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, WorldModel world, Camera canvasCamera, IRxVal<ScreenPosition> mouse)
        {
            return new Init(this);
        }

        public class Init : DefaultScreen, IUsableScreen
        {
            private readonly LevelSelectScreen backing;

            /// <summary>
            /// Virtual because the advanced Init replaces this direct click stream with one that
            /// fires only from its info panel's play button.
            /// </summary>
            public virtual Observable<LevelId> levelStart => backing.levelSelectPanel.levelButtonClick;
            public override GameObject gameObject => backing.gameObject;
            public LevelSelectPanelBase levelSelectPanel => backing.levelSelectPanel;

            public Init(LevelSelectScreen backing): base(ScreensEnum.LevelSelect, null)
            {
                this.backing = backing;
            }
        }

        #endregion
    }
}
