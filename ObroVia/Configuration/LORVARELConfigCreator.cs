/*
 * Parses a fetched config's JSON with the given parser; a parse error becomes an apply error
 * carrying the urls the config came from.
 */
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.ObroVia.Configuration {
  public static class LORVARELConfigCreator {
    public static Either<ConfigApplyError, A> apply<A>(ConfigJsonWithURL cfg, Config.Parser<A> parser, ITiming timing) =>
      Config.parse(cfg.json, parser).map(err => new ConfigApplyError(err, cfg.urls), a => a);
  }
}
