/*
 * Tracks the free box count in two places, a persisted player preference and a reactive value for
 * display, both clamped at zero. Setting boxes writes both. savedBoxes and viewBoxes can also be
 * set separately, letting the shown count differ from the stored one. isFreeBoxAvailable reads
 * only the stored count.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Models
{
    public class GameFreeBoxesModel
    {
        private readonly PrefVal<int> savedBoxesPref;
        private readonly IRxRef<int> viewRxBoxes;

        public IRxVal<int> rxBoxes { get { return viewRxBoxes; } }

        public GameFreeBoxesModel()
        {
            savedBoxesPref = PrefVal.player.integer("free-boxes", 0);
            // The view value starts at the stored count; later writes to savedBoxes alone do not
            // reach it.
            viewRxBoxes = RxRef.a(savedBoxesPref.value);
        }
        
        public int savedBoxes
        {
            get { return savedBoxesPref.value; }
            set { savedBoxesPref.value = Mathf.Max(value, 0); }
        }
 
        public int viewBoxes 
        {
            get { return viewRxBoxes.value; }
            set { viewRxBoxes.value = Mathf.Max(value, 0); }
        }

        public int boxes
        {
            get { return savedBoxes; }
            set
            {
                savedBoxes = value;
                viewBoxes = value;
            }
        }

        public bool isFreeBoxAvailable { get { return boxes > 0; } }
    }
}
