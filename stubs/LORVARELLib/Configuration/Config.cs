// Stand-in for com.beltelor.LORVARELLib.Configuration: configs read from JSON (parsed by Newtonsoft.Json) through composable parsers.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.beltelor.LORVARELLib.Configuration {
  public class ConfigLookupError : Exception {
    public ConfigLookupError(string message) : base(message) { }
    public override string ToString() => $"{nameof(ConfigLookupError)}({Message})";
  }

  public interface IConfig {
    /// <exception cref="ConfigLookupError">when the key is missing or its value does not parse</exception>
    A get<A>(string key, Config.Parser<A> parser);
    /// <summary>None if the key is missing or its value does not parse.</summary>
    Option<A> optGet<A>(string key, Config.Parser<A> parser);
    A as_<A>(Config.Parser<A> parser);
  }

  public static class Config {
    public sealed class Parser<A> {
      internal readonly Fn<string, JToken, Either<ConfigLookupError, A>> parse;
      internal Parser(Fn<string, JToken, Either<ConfigLookupError, A>> parse) { this.parse = parse; }
    }

    public class ParsingError {
      public readonly string message;
      public ParsingError(string message) { this.message = message; }
      public override string ToString() => $"{nameof(ParsingError)}({message})";
    }

    public static Either<ParsingError, A> parse<A>(string json, Parser<A> parser) {
      JToken root;
      try { root = JToken.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None }); }
      catch (JsonException e) { return F.left<ParsingError, A>(new ParsingError($"Invalid JSON: {e.Message}")); }
      return parser.parse("", root).map(e => new ParsingError(e.Message), a => a);
    }

    internal static Parser<A> node<A>(string expected, Fn<JToken, bool> accepts, Fn<string, JToken, A> read) =>
      new Parser<A>((path, json) => {
        if (!accepts(json)) return error<A>($"'{path}': expected {expected}, got {json.Type} {json.ToString(Formatting.None)}");
        try { return new Either<ConfigLookupError, A>(read(path, json)); }
        catch (ConfigLookupError e) { return new Either<ConfigLookupError, A>(e); }
        catch (Exception e) { return error<A>($"'{path}': {e.Message}"); }
      });

    internal static Either<ConfigLookupError, A> error<A>(string message) =>
      new Either<ConfigLookupError, A>(new ConfigLookupError(message));

    static bool isNumber(JToken j) => j.Type == JTokenType.Integer || j.Type == JTokenType.Float;

    public static readonly Parser<IConfig> configParser =
      node<IConfig>("an object", j => j is JObject, (path, j) => new JsonConfig(path, (JObject) j));
    public static readonly Parser<string> stringParser = node("a string", j => j.Type == JTokenType.String, (_, j) => (string) j);
    internal static readonly Parser<int> intParser = node("an integer", j => j.Type == JTokenType.Integer, (_, j) => (int) j);
    public static readonly Parser<uint> uintParser = node("an integer", j => j.Type == JTokenType.Integer, (_, j) => (uint) j);
    internal static readonly Parser<float> floatParser = node("a number", isNumber, (_, j) => (float) j);
    internal static readonly Parser<bool> boolParser = node("a boolean", j => j.Type == JTokenType.Boolean, (_, j) => (bool) j);
    public static readonly Parser<Url> urlParser = stringParser.map(s => new Url(s));
    public static readonly Parser<Url> uriEscapedUrlParser = stringParser.map(s => new Url(Uri.EscapeUriString(s)));

    public static Parser<A> constantParser<A>(A a) => new Parser<A>((_, __) => new Either<ConfigLookupError, A>(a));

    public static Parser<A> configPathedParser<A>(string key, Parser<A> parser) =>
      configParser.flatMapTry((_, cfg) => cfg.get(key, parser));

    public static Parser<ImmutableList<A>> immutableListParser<A>(Parser<A> parser) =>
      node("a list", j => j is JArray, (path, j) =>
        j.Select((item, idx) => parser.parse($"{path}[{idx}]", item).fold(e => throw e, a => a)).ToImmutableList()
      );

    internal static Parser<Dictionary<K, V>> dictParser<K, V>(Parser<K> keyParser, Parser<V> valueParser) =>
      node("an object", j => j is JObject, (path, j) => ((JObject) j).Properties().ToDictionary(
        p => keyParser.parse($"{path}.{p.Name}", new JValue(p.Name)).fold(e => throw e, k => k),
        p => valueParser.parse($"{path}.{p.Name}", p.Value).fold(e => throw e, v => v)
      ));
  }

  class JsonConfig : IConfig {
    readonly string path;
    readonly JObject json;

    public JsonConfig(string path, JObject json) {
      this.path = path;
      this.json = json;
    }

    string pathOf(string key) => path.Length == 0 ? key : $"{path}.{key}";

    Option<JToken> lookup(string key) {
      JToken current = json;
      foreach (var part in key.Split('.')) {
        current = (current as JObject)?[part];
        if (current == null) return Option<JToken>.None;
      }
      return F.some(current);
    }

    public A get<A>(string key, Config.Parser<A> parser) {
      foreach (var value in lookup(key))
        return parser.parse(pathOf(key), value).fold(e => throw e, a => a);
      throw new ConfigLookupError($"'{pathOf(key)}' is missing");
    }

    public Option<A> optGet<A>(string key, Config.Parser<A> parser) =>
      lookup(key).flatMap(value => parser.parse(pathOf(key), value).rightValue);

    public A as_<A>(Config.Parser<A> parser) => parser.parse(path, json).fold(e => throw e, a => a);

    public override string ToString() => json.ToString(Formatting.None);
  }

  public static class ConfigExts {
    public static Config.Parser<B> flatMapTry<A, B>(this Config.Parser<A> p, Fn<string, A, B> f) =>
      new Config.Parser<B>((path, json) => p.parse(path, json).fold(
        e => new Either<ConfigLookupError, B>(e),
        a => {
          try { return new Either<ConfigLookupError, B>(f(path, a)); }
          catch (ConfigLookupError e) { return new Either<ConfigLookupError, B>(e); }
          catch (Exception e) { return Config.error<B>($"'{path}': {e.Message}"); }
        }
      ));

    public static Config.Parser<B> map<A, B>(this Config.Parser<A> p, Fn<string, A, B> f) => p.flatMapTry(f);
    public static Config.Parser<B> map<A, B>(this Config.Parser<A> p, Fn<A, B> f) => p.flatMapTry((_, a) => f(a));

    public static Config.Parser<B> flatMap<A, B>(this Config.Parser<A> p, Fn<string, A, Option<B>> f) =>
      new Config.Parser<B>((path, json) => p.parse(path, json).fold(
        e => new Either<ConfigLookupError, B>(e),
        a => f(path, a).fold(() => Config.error<B>($"'{path}': can't convert {a}"), b => new Either<ConfigLookupError, B>(b))
      ));

    public static Config.Parser<B> flatMap<A, B>(this Config.Parser<A> p, Fn<A, Option<B>> f) => p.flatMap((_, a) => f(a));

    public static Config.Parser<Tpl<A, B>> and<A, B>(this Config.Parser<A> pa, Config.Parser<B> pb) =>
      new Config.Parser<Tpl<A, B>>((path, json) => pa.parse(path, json).fold(
        e => new Either<ConfigLookupError, Tpl<A, B>>(e),
        a => pb.parse(path, json).fold(e => new Either<ConfigLookupError, Tpl<A, B>>(e), b => new Either<ConfigLookupError, Tpl<A, B>>(F.t(a, b)))
      ));
  }

  public static class IConfigExts {
    public static string getString(this IConfig cfg, string key) => cfg.get(key, Config.stringParser);
    public static Option<string> optString(this IConfig cfg, string key) => cfg.optGet(key, Config.stringParser);
    public static int getInt(this IConfig cfg, string key) => cfg.get(key, Config.intParser);
    public static long getLong(this IConfig cfg, string key) =>
      cfg.get(key, Config.node("an integer", j => j.Type == JTokenType.Integer, (_, j) => (long) j));
    public static uint getUInt(this IConfig cfg, string key) => cfg.get(key, Config.uintParser);
    public static float getFloat(this IConfig cfg, string key) => cfg.get(key, Config.floatParser);
    public static bool getBool(this IConfig cfg, string key) => cfg.get(key, Config.boolParser);
    public static List<A> getList<A>(this IConfig cfg, string key, Config.Parser<A> parser) =>
      cfg.get(key, Config.immutableListParser(parser)).ToList();
    public static Dictionary<K, V> getDict<K, V>(this IConfig cfg, string key, Config.Parser<K> keyParser, Config.Parser<V> valueParser) =>
      cfg.get(key, Config.dictParser(keyParser, valueParser));
    public static Range getIRange(this IConfig cfg, string key) =>
      cfg.get(key, Config.configParser.map(c => new Range(c.getInt("from"), c.getInt("to"))));
    public static FRange getFRange(this IConfig cfg, string key) =>
      cfg.get(key, Config.configParser.map(c => new FRange(c.getFloat("from"), c.getFloat("to"))));
  }
}

namespace com.beltelor.LORVARELLib.Data {
  public partial struct Duration {
    /// <summary>A duration in seconds.</summary>
    public static readonly Configuration.Config.Parser<Duration> configParser =
      Configuration.ConfigExts.map(Configuration.Config.floatParser, s => fromSeconds(s));
  }
}
