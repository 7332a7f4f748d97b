/*
 * Serializable pair of string lists from which a random title and a random text are picked
 * independently to build notification text.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.validations;
using UnityEngine;

namespace Assets.Code.Daily {
  [Serializable] public class NotificationTextsLists {
    [SerializeField, NonEmpty] private List<string> titles;
    [SerializeField, NonEmpty] private List<string> texts;

    public NotificationTexts randomLocalNotificationText(string defaultTitle, string defaultText) {
      // An empty list makes getOrThrow throw. The exception is logged when error logging is on,
      // and the caller's defaults are returned instead of propagating it.
      try {
        var title = titles.random().getOrThrow($"WorldBinding#{nameof(titles)} is empty!");
        var text = texts.random().getOrThrow($"WorldBinding#{nameof(texts)} is empty!");
        return new NotificationTexts(title, text);
      }
      catch (Exception e) {
        if (Log.isError) Log.error(e);
        return new NotificationTexts(defaultTitle, defaultText);
      }
    }
  }
}
