// Replaces Elasticsearch (the 7.x REST API, as the NEST client calls it for the full-text search
// part) under /elasticsearch: index exists, create with analysis settings and mappings, _count,
// _stats (the index's size), _bulk, index and delete one document, and _search with the bool
// (must, should), match, multi_match (with AUTO fuzziness) and wildcard queries. Documents stay in
// memory; text is analysed as the index settings say (standard tokenizer, lowercase, stop words, a
// light stemmer, ASCII folding) and hits are scored with BM25. The stop word lists are in
// Data/elasticsearch-stopwords.json. Under /elasticsearch-secured the same cluster has security
// turned on: each request needs a user (Basic) or an API key from Data/elasticsearch-users.json.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Outside;

/// <summary>
/// Serves a fake Elasticsearch cluster. Map registers the same routes twice, and the second copy
/// sits behind an endpoint filter that checks credentials; both copies share one _indices
/// dictionary. Every route except HEAD answers through Reply, which holds one shared lock so that
/// the indices and their documents are touched by one request at a time, and which turns EsError
/// and parse failures into Elasticsearch-shaped error bodies. Writes go through IndexDocument,
/// which creates a missing index and stores the EsDoc built by EsIndex.Analyse. Searches run
/// EsIndex.Search, which dispatches through Run to Bool and Match.
/// </summary>
public class Elasticsearch : IOutsideServer
{
    private readonly Dictionary<string, EsIndex> _indices = new();
    private readonly object _lock = new();

    public void Map(WebApplication app)
    {
        Map(app.MapGroup("/elasticsearch"));
        Map(app.MapGroup("/elasticsearch-secured").AddEndpointFilter(async (context, next) => Authenticated(context.HttpContext.Request)
            ? await next(context)
            : Reply(context.HttpContext, () => throw new EsError(401, "security_exception", "missing authentication credentials for REST request"))));
    }

    private static bool Authenticated(HttpRequest request)
    {
        var data = JsonNode.Parse(File.ReadAllText(Program.DataFile("elasticsearch-users.json")))!;
        var header = request.Headers.Authorization.ToString();
        return data["users"]!.AsObject().Any(user => header == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user.Key}:{user.Value}")))
            || data["apiKeys"]!.AsArray().Any(key => header == $"ApiKey {key}");
    }

    private void Map(RouteGroupBuilder es)
    {
        es.MapGet("/", (HttpContext http) => Reply(http, () => new JsonObject
        {
            ["name"] = "outside",
            ["cluster_name"] = "outside",
            ["version"] = new JsonObject { ["number"] = "7.17.5", ["build_flavor"] = "default", ["lucene_version"] = "8.11.1" },
            ["tagline"] = "You Know, for Search"
        }));
        es.MapMethods("/{index}", ["HEAD"], (HttpContext http, string index) =>
        {
            Headers(http);
            lock (_lock)
                return Results.StatusCode(_indices.ContainsKey(index) ? 200 : 404);
        });
        es.MapPut("/{index}", async (HttpContext http, string index) =>
        {
            var text = await ReadAsync(http.Request);
            return Reply(http, () =>
            {
                var body = Parse(text);
                if (_indices.ContainsKey(index))
                    throw new EsError(400, "resource_already_exists_exception", $"index [{index}] already exists", index);
                // Elasticsearch rejects index names with uppercase letters and certain other
                // characters; this stub accepts any name.
                _indices[index] = new EsIndex(index, body);
                return new JsonObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = index };
            });
        });
        es.MapMethods("/{index}/_count", ["GET", "POST"], (HttpContext http, string index) =>
            Reply(http, () => new JsonObject { ["count"] = Get(index).Docs.Count }));
        es.MapGet("/{index}/_stats", (HttpContext http, string index) => Reply(http, () =>
        {
            // The size is the summed UTF-8 length of the stored sources, not the on-disk store
            // size that Elasticsearch reports.
            var size = Get(index).Docs.Values.Sum(d => (long)Encoding.UTF8.GetByteCount(d.Source.ToJsonString()));
            return new JsonObject { ["indices"] = new JsonObject { [index] = new JsonObject { ["total"] = new JsonObject { ["store"] = new JsonObject { ["size_in_bytes"] = size } } } } };
        }));
        es.MapMethods("/{index}/_search", ["GET", "POST"], async (HttpContext http, string index) =>
        {
            var text = await ReadAsync(http.Request);
            return Reply(http, () => Get(index).Search(Parse(text) ?? new JsonObject()));
        });
        es.MapMethods("/_bulk", ["POST", "PUT"], async (HttpContext http) =>
        {
            var text = await ReadAsync(http.Request);
            return Reply(http, () => Bulk(text.Split('\n', StringSplitOptions.RemoveEmptyEntries)));
        });
        es.MapMethods("/{index}/_doc/{id}", ["PUT", "POST"], async (HttpContext http, string index, string id) =>
        {
            var text = await ReadAsync(http.Request);
            return Reply(http, () =>
            {
                var body = Parse(text);
                if (body is not JsonObject source)
                    throw new EsError(400, "parse_exception", "request body is required");
                var (result, created) = IndexDocument(index, id, source);
                http.Response.StatusCode = created ? 201 : 200;
                return result;
            });
        });
        es.MapDelete("/{index}/_doc/{id}", (HttpContext http, string index, string id) => Reply(http, () =>
        {
            var esIndex = Get(index);
            var found = esIndex.Docs.Remove(id);
            http.Response.StatusCode = found ? 200 : 404;
            return DocResult(esIndex, id, found ? "deleted" : "not_found");
        }));
    }

    private JsonObject Bulk(string[] lines)
    {
        var items = new JsonArray();
        for (var i = 0; i < lines.Length; i++)
        {
            var (action, meta) = JsonNode.Parse(lines[i])!.AsObject().Single();
            // Only the index action is taken here; Elasticsearch's bulk API also accepts create,
            // update and delete actions.
            if (action != "index")
                throw new EsError(400, "illegal_argument_exception", $"Malformed action/metadata line [{i + 1}], expected index but found [{action}]");
            var index = (string?)meta?["_index"] ?? throw new EsError(400, "action_request_validation_exception", "index is missing");
            var id = meta!["_id"]?.ToString() ?? Guid.NewGuid().ToString("N");
            var (result, created) = IndexDocument(index, id, JsonNode.Parse(lines[++i])!.AsObject());
            result["status"] = created ? 201 : 200;
            items.Add(new JsonObject { ["index"] = result });
        }
        // errors is always false here, and a failing document fails the whole request, whereas
        // Elasticsearch reports a document's failure in its own item and sets errors to true.
        return new JsonObject { ["took"] = 1, ["errors"] = false, ["items"] = items };
    }

    private (JsonObject Result, bool Created) IndexDocument(string index, string id, JsonObject source)
    {
        // As Elasticsearch does, writing to a missing index creates it with dynamic mappings.
        if (!_indices.TryGetValue(index, out var esIndex))
            _indices[index] = esIndex = new EsIndex(index, null);
        var created = !esIndex.Docs.ContainsKey(id);
        esIndex.Docs[id] = esIndex.Analyse(id, source);
        return (DocResult(esIndex, id, created ? "created" : "updated"), created);
    }

    private static JsonObject DocResult(EsIndex index, string id, string result) =>
        new() { ["_index"] = index.Name, ["_type"] = "_doc", ["_id"] = id, ["result"] = result };

    private EsIndex Get(string index) =>
        _indices.TryGetValue(index, out var esIndex) ? esIndex : throw new EsError(404, "index_not_found_exception", $"no such index [{index}]", index);

    private static void Headers(HttpContext http) => http.Response.Headers["X-Elastic-Product"] = "Elasticsearch";

    private IResult Reply(HttpContext http, Func<JsonNode> answer)
    {
        Headers(http);
        JsonNode body;
        lock (_lock)
        {
            try
            {
                body = answer();
            }
            catch (EsError error)
            {
                http.Response.StatusCode = error.Status;
                body = new JsonObject { ["error"] = error.Body(), ["status"] = error.Status };
            }
            catch (Exception exception) when (exception is JsonException or InvalidOperationException or FormatException)
            {
                http.Response.StatusCode = 400;
                body = new JsonObject { ["error"] = new EsError(400, "parsing_exception", exception.Message).Body(), ["status"] = 400 };
            }
        }
        return Results.Text(body.ToJsonString(), "application/json; charset=UTF-8", Encoding.UTF8, http.Response.StatusCode);
    }

    private static Task<string> ReadAsync(HttpRequest request) => new StreamReader(request.Body).ReadToEndAsync();

    private static JsonNode? Parse(string text) => string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
}

/// <summary>
/// An error as Elasticsearch reports it: the HTTP status, its type and reason.
/// </summary>
public class EsError(int status, string type, string reason, string? index = null) : Exception(reason)
{
    public int Status { get; } = status;

    public JsonObject Body()
    {
        JsonObject Cause() => new() { ["type"] = type, ["reason"] = Message, ["index"] = index };
        var body = Cause();
        body["root_cause"] = new JsonArray(Cause());
        return body;
    }
}

/// <summary>
/// One stored document: its source and, per searchable field, the terms its text gives.
/// </summary>
public record EsDoc(string Id, int Order, JsonObject Source, Dictionary<string, List<string>> Terms);

/// <summary>
/// How a field is indexed: text-like fields through their analyzer, keyword fields as one whole
/// term, other types not searched by text.
/// </summary>
public record EsField(string Type, Func<string, List<string>>? Analyzer);

/// <summary>
/// One index: its analyzers and field mappings from the create request, its documents, and the
/// queries run against them.
/// </summary>
public class EsIndex
{
    private const double K1 = 1.2, B = 0.75;
    private static readonly Lazy<Dictionary<string, HashSet<string>>> StopLists = new(() =>
        JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(Program.DataFile("elasticsearch-stopwords.json")))!
            .ToDictionary(p => p.Key, p => p.Value.ToHashSet()));

    private readonly Dictionary<string, Func<string, List<string>>> _analyzers = new() { ["standard"] = text => Tokenize(text).Select(t => t.ToLowerInvariant()).ToList() };
    private readonly Dictionary<string, EsField> _fields = new();
    private int _order;

    public EsIndex(string name, JsonNode? body)
    {
        Name = name;
        var analysis = body?["settings"]?["analysis"] ?? body?["settings"]?["index"]?["analysis"];
        var filters = new Dictionary<string, Func<List<string>, List<string>>>
        {
            ["lowercase"] = tokens => tokens.Select(t => t.ToLowerInvariant()).ToList(),
            ["asciifolding"] = tokens => tokens.Select(Fold).ToList()
        };
        foreach (var (filterName, definition) in analysis?["filter"]?.AsObject() ?? [])
        {
            filters[filterName] = (string?)definition?["type"] switch
            {
                "stop" => Stop(definition!["stopwords"] is JsonArray words ? words.Select(w => (string)w!) : [(string?)definition["stopwords"] ?? "_english_"]),
                "stemmer" => Stemmer((string?)definition!["language"] ?? "english"),
                var type => throw new EsError(400, "illegal_argument_exception", $"Unknown filter type [{type}] for [{filterName}]")
            };
        }
        foreach (var (analyzerName, definition) in analysis?["analyzer"]?.AsObject() ?? [])
        {
            if ((string?)definition?["tokenizer"] is not (null or "standard"))
                throw new EsError(400, "illegal_argument_exception", $"failed to find tokenizer under name [{definition!["tokenizer"]}]");
            var chain = (definition?["filter"]?.AsArray() ?? []).Select(f => (string)f!).Select(f =>
                filters.TryGetValue(f, out var filter) ? filter : throw new EsError(400, "illegal_argument_exception", $"failed to find filter under name [{f}]")).ToList();
            _analyzers[analyzerName] = text => chain.Aggregate(Tokenize(text), (current, filter) => filter(current));
        }
        foreach (var (fieldName, definition) in body?["mappings"]?["properties"]?.AsObject() ?? [])
            _fields[fieldName] = Field((string?)definition?["type"] ?? "object", (string?)definition?["analyzer"]);
    }

    public string Name { get; }
    public Dictionary<string, EsDoc> Docs { get; } = new();

    public EsDoc Analyse(string id, JsonObject source)
    {
        var terms = new Dictionary<string, List<string>>();
        foreach (var (fieldName, value) in source)
        {
            if (value is null)
                continue;
            if (!_fields.TryGetValue(fieldName, out var field))
            {
                // Dynamic mapping: strings become text fields, numbers and booleans are kept as they are.
                var kind = value.GetValueKind();
                // Elasticsearch maps decimal numbers as float and booleans as boolean, and gives
                // strings a keyword subfield. Here every number becomes long and every other
                // non-string value becomes object, so none of them get terms and they are never
                // searched.
                _fields[fieldName] = field = Field(kind == JsonValueKind.String ? "text" : kind == JsonValueKind.Number ? "long" : "object", null);
            }
            if (field.Type == "keyword")
                terms[fieldName] = [value.ToString()];
            else if (field.Analyzer != null)
                terms[fieldName] = field.Analyzer(value.ToString());
        }
        return new EsDoc(id, _order++, source, terms);
    }

    public JsonObject Search(JsonNode body)
    {
        var from = (int?)body["from"] ?? 0;
        var size = (int?)body["size"] ?? 10;
        // In Elasticsearch, a search body without a query matches all documents; this stub
        // requires a query.
        var matches = Run(body["query"]!.AsObject());
        var hits = matches.OrderByDescending(m => m.Value).ThenBy(m => m.Key.Order).ToList();
        // took is a fixed 1 rather than the measured time that Elasticsearch reports.
        return new JsonObject
        {
            ["took"] = 1,
            ["timed_out"] = false,
            ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
            ["hits"] = new JsonObject
            {
                ["total"] = new JsonObject { ["value"] = hits.Count, ["relation"] = "eq" },
                ["max_score"] = hits.Count > 0 ? hits[0].Value : (double?)null,
                ["hits"] = new JsonArray(hits.Skip(from).Take(size).Select(h => (JsonNode)new JsonObject
                {
                    ["_index"] = Name,
                    ["_type"] = "_doc",
                    ["_id"] = h.Key.Id,
                    ["_score"] = h.Value,
                    ["_source"] = h.Key.Source.DeepClone()
                }).ToArray())
            }
        };
    }

    /// <summary>
    /// The documents a query matches, with their scores.
    /// </summary>
    public Dictionary<EsDoc, double> Run(JsonObject query)
    {
        var (kind, spec) = query.Single();
        switch (kind)
        {
            case "match":
            {
                var (field, o) = spec!.AsObject().Single();
                return Match(field, (string)o!["query"]!, (string?)o["operator"], (string?)o["fuzziness"], 1);
            }
            case "multi_match":
            {
                // best_fields: each document scores by its best field.
                var result = new Dictionary<EsDoc, double>();
                foreach (var fieldSpec in spec!["fields"]!.AsArray().Select(f => (string)f!))
                {
                    var parts = fieldSpec.Split('^');
                    var boost = parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1;
                    foreach (var (doc, score) in Match(parts[0], (string)spec["query"]!, (string?)spec["operator"], (string?)spec["fuzziness"], boost))
                        result[doc] = Math.Max(result.GetValueOrDefault(doc), score);
                }
                return result;
            }
            case "wildcard":
            {
                var (field, o) = spec!.AsObject().Single();
                var regex = new Regex("^" + string.Concat(((string)o!["value"]!).Select(c => c == '*' ? ".*" : c == '?' ? "." : Regex.Escape(c.ToString()))) + "$", RegexOptions.Singleline);
                return Docs.Values.Where(d => d.Terms.TryGetValue(field, out var terms) && terms.Any(regex.IsMatch)).ToDictionary(d => d, _ => 1.0);
            }
            case "bool":
                return Bool(spec!.AsObject());
            // Query types other than these four, such as term, range or match_all, are rejected
            // here, though Elasticsearch supports them.
            default:
                throw new EsError(400, "parsing_exception", $"unknown query [{kind}]");
        }
    }

    private Dictionary<EsDoc, double> Bool(JsonObject spec)
    {
        List<Dictionary<EsDoc, double>> Clauses(string occur) => spec[occur] switch
        {
            JsonArray array => array.Select(q => Run(q!.AsObject())).ToList(),
            JsonObject single => [Run(single)],
            _ => []
        };
        // Only must and should are read; Elasticsearch's filter, must_not and minimum_should_match
        // are ignored by this stub.
        var must = Clauses("must");
        var should = Clauses("should");
        // Without a must clause, at least one should clause has to match.
        var minimumShould = must.Count == 0 && should.Count > 0 ? 1 : 0;

        var result = new Dictionary<EsDoc, double>();
        foreach (var doc in Docs.Values.Where(d => must.All(c => c.ContainsKey(d))))
        {
            var matchedShould = should.Where(c => c.ContainsKey(doc)).ToList();
            if (matchedShould.Count >= minimumShould)
                result[doc] = must.Sum(c => c[doc]) + matchedShould.Sum(c => c[doc]);
        }
        return result;
    }

    /// <summary>
    /// A match query on one field: the text is analysed as the field is, each term (or, with
    /// fuzziness, the indexed terms within its edit distance) is scored with BM25, "and" requires
    /// every term.
    /// </summary>
    private Dictionary<EsDoc, double> Match(string fieldName, string text, string? @operator, string? fuzziness, double boost)
    {
        var result = new Dictionary<EsDoc, double>();
        if (!_fields.TryGetValue(fieldName, out var field) || (field.Type != "keyword" && field.Analyzer == null))
            return result;
        var queryTerms = field.Type == "keyword" ? new List<string> { text } : field.Analyzer!(text);
        if (queryTerms.Count == 0)
            return result;

        var docs = Docs.Values.Where(d => d.Terms.ContainsKey(fieldName)).ToList();
        var averageLength = docs.Count == 0 ? 1 : docs.Average(d => Math.Max(d.Terms[fieldName].Count, 1));
        var indexedTerms = docs.SelectMany(d => d.Terms[fieldName]).ToHashSet();
        var b = field.Type == "keyword" ? 0 : B;
        var requireAll = string.Equals(@operator, "and", StringComparison.OrdinalIgnoreCase);

        // Each query term is expanded to the indexed terms it matches, with a weight below 1 for
        // the ones reached by edits.
        var expansions = queryTerms.Select(term =>
        {
            var maxEdits = MaxEdits(fuzziness, term);
            return maxEdits == 0
                ? new Dictionary<string, double> { [term] = 1 }
                : indexedTerms.Select(t => (Term: t, Edits: Distance(term, t, maxEdits)))
                    .Where(x => x.Edits <= maxEdits)
                    .ToDictionary(x => x.Term, x => 1 - (double)x.Edits / Math.Min(term.Length, x.Term.Length));
        }).ToList();
        var documentFrequency = expansions.SelectMany(e => e.Keys).Distinct().ToDictionary(t => t, t => docs.Count(d => d.Terms[fieldName].Contains(t)));

        foreach (var doc in docs)
        {
            var terms = doc.Terms[fieldName];
            double score = 0;
            var matched = 0;
            foreach (var expansion in expansions)
            {
                double best = 0;
                foreach (var (term, weight) in expansion)
                {
                    var frequency = terms.Count(t => t == term);
                    if (frequency == 0)
                        continue;
                    var n = documentFrequency[term];
                    var idf = Math.Log(1 + (docs.Count - n + 0.5) / (n + 0.5));
                    var tf = frequency / (frequency + K1 * (1 - b + b * terms.Count / averageLength));
                    best = Math.Max(best, weight * idf * tf);
                }
                if (best > 0)
                {
                    matched++;
                    score += best;
                }
            }
            if (matched > 0 && (!requireAll || matched == expansions.Count))
                result[doc] = boost * score;
        }
        return result;
    }

    private EsField Field(string type, string? analyzer) => type switch
    {
        "text" or "search_as_you_type" => new EsField(type, _analyzers.TryGetValue(analyzer ?? "standard", out var a) ? a
            : throw new EsError(400, "mapper_parsing_exception", $"analyzer [{analyzer}] has not been configured in mappings")),
        _ => new EsField(type, null)
    };

    /// <summary>
    /// The edits a fuzzy term may take: AUTO gives none up to 2 characters, one up to 5, then two.
    /// </summary>
    private static int MaxEdits(string? fuzziness, string term) =>
        !string.Equals(fuzziness, "AUTO", StringComparison.OrdinalIgnoreCase) ? 0 : term.Length < 3 ? 0 : term.Length < 6 ? 1 : 2;

    /// <summary>
    /// Edit distance with transpositions; anything past the limit comes back as limit + 1.
    /// </summary>
    private static int Distance(string a, string b, int limit)
    {
        if (Math.Abs(a.Length - b.Length) > limit)
            return limit + 1;
        var d = new int[a.Length + 1, b.Length + 1];
        for (var i = 0; i <= a.Length; i++) d[i, 0] = i;
        for (var j = 0; j <= b.Length; j++) d[0, j] = j;
        for (var i = 1; i <= a.Length; i++)
            for (var j = 1; j <= b.Length; j++)
            {
                var cost = a[i - 1] == b[j - 1] ? 0 : 1;
                d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
                if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1])
                    d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + 1);
            }
        return Math.Min(d[a.Length, b.Length], limit + 1);
    }

    /// <summary>
    /// Words are runs of letters and digits (with their combining marks).
    /// </summary>
    private static List<string> Tokenize(string text) =>
        Regex.Matches(text, @"[\p{L}\p{N}][\p{L}\p{N}\p{M}]*").Select(m => m.Value).ToList();

    private static string Fold(string token) =>
        new string(token.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);

    /// <summary>
    /// A stop filter of the given words, where a name such as "_czech_" stands for that language's
    /// list and "_none_" for no words.
    /// </summary>
    private static Func<List<string>, List<string>> Stop(IEnumerable<string> list)
    {
        var words = list.SelectMany<string, string>(w => w == "_none_" ? []
            : w.Length > 2 && w[0] == '_' && w[^1] == '_' && StopLists.Value.TryGetValue(w[1..^1], out var named) ? named : [w]).ToHashSet();
        return tokens => tokens.Where(t => !words.Contains(t)).ToList();
    }

    /// <summary>
    /// A light stemmer: Czech loses its case and possessive endings, English its plural and verb
    /// endings; a stem keeps at least three letters, and a long Czech stem then loses its possessive
    /// suffix. Other languages are left unstemmed.
    /// </summary>
    private static Func<List<string>, List<string>> Stemmer(string language)
    {
        string[] endings = language.ToLowerInvariant() switch
        {
            "czech" => ["atech", "ětem", "etem", "atům", "ech", "ich", "ích", "ého", "ěmi", "emi", "ému", "ete", "eti", "iho", "ího", "ími", "imu",
                "ách", "ata", "aty", "ých", "ama", "ami", "ové", "ovi", "ými", "ům", "em", "es", "ém", "ím", "at", "ám", "os", "us", "ým", "mi", "ou",
                "ův", "a", "e", "i", "o", "u", "y", "á", "é", "í", "ý", "ě", "ů"],
            "english" or "light_english" => ["ies", "ing", "ed", "es", "s"],
            _ => []
        };
        return tokens => tokens.Select(token =>
        {
            var ending = endings.FirstOrDefault(e => token.EndsWith(e, StringComparison.Ordinal) && token.Length - e.Length >= 3 && !(e == "s" && token.EndsWith("ss")));
            var stem = ending == null ? token : token[..^ending.Length] + (ending == "ies" ? "y" : "");
            return language.ToLowerInvariant() == "czech" && stem.Length > 5 && (stem.EndsWith("ov") || stem.EndsWith("in") || stem.EndsWith("ův")) ? stem[..^2] : stem;
        }).ToList();
    }
}
