/*
 * Holds a promo picture's main and thumbnail URLs, parsed from the "main" and "thumb" keys.
 */
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration 
{
	public struct PromoImageUrls 
	{
		public readonly Url main;
		public readonly Url thumbnail;

		public PromoImageUrls(Url main, Url thumbnail) {
			this.main = main;
			this.thumbnail = thumbnail;
		}

		/// <summary>
		/// Each parsed path is appended to baseUrl, so the config holds paths relative to that
		/// base.
		/// </summary>
		public static Config.Parser<PromoImageUrls> parser(Url baseUrl) =>
			Config.configPathedParser("main", Config.uriEscapedUrlParser)
				.and(Config.configPathedParser("thumb", Config.uriEscapedUrlParser))
				.map((path, t) => new PromoImageUrls(baseUrl + t._1, baseUrl + t._2));
	}
}
