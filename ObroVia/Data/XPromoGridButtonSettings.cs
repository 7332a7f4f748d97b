/*
 * Describes one grid button for a game: name, description, tag line, bundle identifier, icon and
 * game URLs, and promo pictures, all read from config by parser. Parsing leaves the slot at 0 and
 * the image future null. placed then returns a copy that carries the slot and the loading image,
 * leaving the original untouched.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace com.beltelor.ObroVia.Data
{
	public struct XPromoGridButtonSettings
	{
		public readonly Url iconUrl;
		public readonly Url gameUrl;
		public readonly string description;
		public readonly string name;
		public readonly string tagLine;
		public readonly string bundleIdentifier;
		public readonly ImmutableArray<PromoImageUrls> promoImageUrls;
		/// <summary>The game's slot on the start screen and its icon, once the config is in use.</summary>
		public int positionIndex { get; private set; }
		/// <summary>
		/// Null until placed is called.
		/// </summary>
		public Future<Texture2D> imageFtr { get; private set; }
		
		public XPromoGridButtonSettings(
			ImmutableArray<PromoImageUrls> promoImageUrls, Url iconUrl, string description, 
			string name, string tagLine, string bundleIdentifier, Url gameUrl
		) {
			this.promoImageUrls = promoImageUrls;
			this.iconUrl = iconUrl;
			this.description = description;
			this.name = name;
			this.tagLine = tagLine;
			this.gameUrl = gameUrl;
			this.bundleIdentifier = bundleIdentifier;
			positionIndex = 0;
			imageFtr = null;
		}

		public XPromoGridButtonSettings placed(int positionIndex, Future<Texture2D> imageFtr) {
			// Copying the struct and setting the private setters on the copy leaves this instance
			// unchanged.
			var placed = this;
			placed.positionIndex = positionIndex;
			placed.imageFtr = imageFtr;
			return placed;
		}

		public override string ToString() {
			return $"{GetType().Name}[" +
				$"{nameof(iconUrl)}: {iconUrl}, " +
				$"{nameof(description)}: {description}, " +
				$"{nameof(name)}: {name}, " +
				$"{nameof(tagLine)}: {tagLine}, " +
				$"{nameof(gameUrl)}: {gameUrl}, " +
				$"{nameof(bundleIdentifier)}: {bundleIdentifier}, " +
				$"{nameof(promoImageUrls)}: {promoImageUrls.mkStringEnum(", ", "[", "]")}" +
			"]";
		}

		public static Config.Parser<XPromoGridButtonSettings> parser(Url baseUrl) =>
			Config.configParser.flatMapTry((path, cfg) => {
				// Keys read are name, icon, description, tag-line, pkg, url and promo-pics; icon
				// uses the URI-escaped parser while url uses the plain one.
				var name = cfg.getString("name");
				var iconUrl = cfg.get<Url>("icon", Config.uriEscapedUrlParser);
				var description = cfg.getString("description");
				var tagLine = cfg.getString("tag-line");
				var pckg = cfg.getString("pkg");
				var gameUrl = cfg.get<Url>("url", Config.urlParser);

				// Each promo-pics entry is parsed against the same baseUrl, so its main and thumb
				// paths resolve from one base.
				var promoImages = cfg.getList("promo-pics", PromoImageUrls.parser(baseUrl));

				return new XPromoGridButtonSettings(
					promoImages.ToImmutableArray(), iconUrl, description, name, tagLine, pckg, gameUrl
				);
			});
	}
}
