// Stand-in for BoboBrowse.Net, which no registry serves: faceted browsing over a Lucene.Net 4.8
// index with only the members the product calls. A request is a query plus value selections on
// multi-valued fields; the result is one page of hits, the total hit count and, for each field
// with a facet spec, how many of all the hits carry each stored value of that field.
using System.Collections.Generic;
using System.Linq;
using BoboBrowse.Net.Facets;
using Lucene.Net.Index;
using Lucene.Net.Search;

namespace BoboBrowse.Net
{
    public class BrowseSelection
    {
        public enum ValueOperation
        {
            ValueOperationOr,
            ValueOperationAnd
        }

        private readonly List<string> values = new List<string>();

        public BrowseSelection(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }

        public ValueOperation SelectionOperation { get; set; }

        public IEnumerable<string> Values { get { return values; } }

        public void AddValue(string value)
        {
            values.Add(value);
        }
    }

    public class FacetSpec
    {
    }

    public class BrowseRequest
    {
        private readonly List<BrowseSelection> selections = new List<BrowseSelection>();
        private readonly Dictionary<string, FacetSpec> facetSpecs = new Dictionary<string, FacetSpec>();

        public int Count { get; set; }
        public int Offset { get; set; }
        public Query Query { get; set; }
        public SortField[] Sort { get; set; }

        public IEnumerable<BrowseSelection> Selections { get { return selections; } }
        public IEnumerable<string> FacetFields { get { return facetSpecs.Keys; } }

        public void AddSelection(BrowseSelection selection)
        {
            selections.Add(selection);
        }

        public void SetFacetSpec(string fieldName, FacetSpec spec)
        {
            facetSpecs[fieldName] = spec;
        }
    }

    public class BrowseHit
    {
        public int DocId { get; set; }
    }

    public class BrowseFacet
    {
        public string Value { get; set; }
        public int FacetValueHitCount { get; set; }
    }

    public interface IFacetAccessible
    {
        IEnumerable<BrowseFacet> GetFacets();
    }

    internal class FacetCounts : IFacetAccessible
    {
        private readonly List<BrowseFacet> facets;

        public FacetCounts(List<BrowseFacet> facets)
        {
            this.facets = facets;
        }

        public IEnumerable<BrowseFacet> GetFacets()
        {
            return facets;
        }
    }

    public class BrowseResult
    {
        public int NumHits { get; set; }
        public BrowseHit[] Hits { get; set; }
        public Dictionary<string, IFacetAccessible> FacetMap { get; set; }
    }

    public class BoboIndexReader
    {
        private BoboIndexReader(IndexReader reader, IFacetHandler[] facetHandlers)
        {
            Reader = reader;
            FacetHandlers = facetHandlers;
        }

        public IndexReader Reader { get; private set; }

        public IFacetHandler[] FacetHandlers { get; private set; }

        public static BoboIndexReader GetInstance(IndexReader reader, IFacetHandler[] facetHandlers)
        {
            return new BoboIndexReader(reader, facetHandlers);
        }
    }

    public class BoboBrowser
    {
        private readonly BoboIndexReader reader;
        private readonly IndexSearcher searcher;

        public BoboBrowser(BoboIndexReader reader)
        {
            this.reader = reader;
            searcher = new IndexSearcher(reader.Reader);
        }

        public Lucene.Net.Documents.Document Doc(int docId)
        {
            return searcher.Doc(docId);
        }

        public BrowseResult Browse(BrowseRequest request)
        {
            var query = new BooleanQuery();
            query.Add(request.Query ?? new MatchAllDocsQuery(), Occur.MUST);
            foreach (var selection in request.Selections)
            {
                var any = new BooleanQuery();
                foreach (var value in selection.Values)
                {
                    var term = new TermQuery(new Term(selection.FieldName, value));
                    if (selection.SelectionOperation == BrowseSelection.ValueOperation.ValueOperationAnd)
                        query.Add(term, Occur.MUST);
                    else
                        any.Add(term, Occur.SHOULD);
                }
                if (any.Clauses.Count > 0)
                    query.Add(any, Occur.MUST);
            }

            var all = System.Math.Max(1, reader.Reader.MaxDoc);
            var hits = request.Sort != null
                ? searcher.Search(query, all, new Sort(request.Sort)).ScoreDocs
                : searcher.Search(query, all).ScoreDocs;

            var facetMap = new Dictionary<string, IFacetAccessible>();
            var handledFields = reader.FacetHandlers.Select(h => h.Name);
            foreach (var field in request.FacetFields.Where(f => handledFields.Contains(f)))
            {
                var counts = hits
                    .SelectMany(h => searcher.Doc(h.Doc).GetValues(field).Distinct())
                    .GroupBy(v => v)
                    .Select(g => new BrowseFacet { Value = g.Key, FacetValueHitCount = g.Count() })
                    .OrderBy(f => f.Value, System.StringComparer.Ordinal)
                    .ToList();
                facetMap[field] = new FacetCounts(counts);
            }

            return new BrowseResult
            {
                NumHits = hits.Length,
                Hits = hits.Skip(request.Offset).Take(request.Count).Select(h => new BrowseHit { DocId = h.Doc }).ToArray(),
                FacetMap = facetMap
            };
        }
    }
}

namespace BoboBrowse.Net.Facets
{
    public interface IFacetHandler
    {
        string Name { get; }
    }
}

namespace BoboBrowse.Net.Facets.Impl
{
    /// <summary>
    /// Facets over a field that holds several stored values per document.
    /// </summary>
    public class MultiValueFacetHandler : IFacetHandler
    {
        public MultiValueFacetHandler(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
