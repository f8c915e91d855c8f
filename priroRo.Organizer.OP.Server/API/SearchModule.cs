/*
 * Defines the search criteria and result shapes (documents, counts and weighted labels), together
 * with helpers that join two boolean expression trees into one. Compose rewrites the second
 * lambda's parameters into the first's through ParameterRebinder. The result is a single lambda
 * over one parameter list, which a LINQ provider can still translate as a whole.
 */
using priroRo.Organizer.OP.SQLiteDAL;
using PriroRo.Organizer.Lucene;
using LinqKit;
using Nancy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace priroRo.Organizer.OP.Server.API
{
    public class Criteria
    {
        public Criteria()
        {
            // Both ID sets start empty, so callers can add to them without null checks, and
            // repeated IDs collapse into one entry.
            this.SearchLabelIDs = new HashSet<string>();
            this.SearchCategoryIDs = new HashSet<string>();
        }

        public string SearchText { get; set; }
        public string SortOrder { get; set; }
        public HashSet<string> SearchCategoryIDs { get; set; }
        public HashSet<string> SearchLabelIDs { get; set; }
        public bool ShowOnlyUntagged { get; set; }
        public string DocumentFilter { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string DateFilter { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ThroughDate { get; set; }
    }

    public class SortAndFilterReturnValue
    {
        public SortAndFilterReturnValue()
        {
            FilteredDocuments = new List<Document>();
            WeightedLabels = new List<WeightedLabel>();
        }

        public List<Document> FilteredDocuments { get; set; }
        public int TotalNumberOfDocuments { get; set; }
        public int FilteredNumberOfDocuments { get; set; }
        public List<WeightedLabel> WeightedLabels { get; set; }
    }

    public class WeightedLabel
    {
        public Label Label { get; set; }
        public int Weight { get; set; }
        public int Count { get; set; }
    }

    class LabelDto
    {
        public string LabelId { get; set; }
        public int Count { get; set; }
    }

    public static class Utility
    {
        /// <summary>
        /// Parameters are paired by position. For example, x =&gt; x.A and y =&gt; y.B become x
        /// =&gt; x.A merged with x.B. Without the rebinding, y would be an unbound parameter inside
        /// the new lambda, and the lambda could not be compiled or translated.
        /// </summary>
        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            // zip parameters (map from parameters of second to parameters of first)
            var map = first.Parameters
                .Select((f, i) => new { f, s = second.Parameters[i] })
                .ToDictionary(p => p.s, p => p.f);

            // replace parameters in the second lambda expression with the parameters in the first
            var secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);

            // create a merged lambda expression with parameters from the first expression
            return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Expression.And is the non-short-circuiting operator; on bool operands it gives
            // logical AND, with both sides always evaluated.
            return first.Compose(second, Expression.And);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Expression.Or likewise evaluates both sides; on bool operands it gives logical OR.
            return first.Compose(second, Expression.Or);
        }
    }

    public class ParameterRebinder : System.Linq.Expressions.ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;

        public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
        {
            // A null map becomes an empty one, so visiting then returns the expression with its
            // parameters unchanged.
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }

        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            ParameterExpression replacement;

            // Parameters that are not keys in the map are kept as they are, so only the second
            // lambda's own parameters are swapped.
            if (map.TryGetValue(p, out replacement))
            {
                p = replacement;
            }

            return base.VisitParameter(p);
        }
    }
}
