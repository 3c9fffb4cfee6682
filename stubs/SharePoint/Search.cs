// Stands in for SharePoint Server 2010's people search (Microsoft.Office.Server.Search.Query): answers a FullTextSqlQuery
// "SELECT columns FROM SCOPE() WHERE ... Contains(Property, '"term"') OR ..." over the profiles of UserProfiles.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Search.Query
{
    public enum ResultType
    {
        RelevantResults = 1
    }

    public class FullTextSqlQuery
    {
        // The multi-valued managed properties and the profile properties they are crawled from.
        private static readonly Dictionary<string, string> MultiValued = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Interests", "SPS-Interests" },
            { "Skills", "SPS-Skills" }
        };

        private readonly SPSite _site;

        public FullTextSqlQuery(SPSite site)
        {
            _site = site;
        }

        public string QueryText { get; set; }

        /// <summary>
        /// ResultTypes is never read here: Execute always returns only the relevant-results table.
        /// </summary>
        public ResultType ResultTypes { get; set; }

        public int RowLimit { get; set; }

        private static string ProfileProperty(string managedProperty)
        {
            return MultiValued.ContainsKey(managedProperty) ? MultiValued[managedProperty] : managedProperty;
        }

        public ResultTableCollection Execute()
        {
            string[] columns = Regex.Match(QueryText, @"SELECT\s+(.*?)\s+FROM", RegexOptions.IgnoreCase).Groups[1].Value
                .Split(',').Select(column => column.Trim()).ToArray();
            // Only Contains clauses are read, all joined as OR, and a term matches only a property
            // value equal to it as a whole, ignoring case, whereas SharePoint's full-text Contains
            // matches words within a value and applies the rest of the WHERE clause.
            var clauses = Regex.Matches(QueryText, @"Contains\(\s*([\w-]+)\s*,\s*'""((?:[^']|'')*)""'\s*\)", RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(clause => new { Property = ProfileProperty(clause.Groups[1].Value), Term = clause.Groups[2].Value.Replace("''", "'") })
                .ToList();
            List<object[]> rows = new UserProfileManager(SPServiceContext.GetContext(_site)).Profiles
                .Where(profile => clauses.Any(clause => profile.Values(clause.Property).Any(value => string.Equals(value, clause.Term, StringComparison.OrdinalIgnoreCase))))
                .Take(RowLimit)
                .Select(profile => columns.Select(column =>
                {
                    string[] values = profile.Values(ProfileProperty(column));
                    if (values.Length == 0)
                        return DBNull.Value;
                    return MultiValued.ContainsKey(column) ? (object)values : values[0];
                }).ToArray())
                .ToList();
            return new ResultTableCollection(new ResultTable(rows));
        }
    }

    public class ResultTableCollection
    {
        private readonly ResultTable _relevantResults;

        internal ResultTableCollection(ResultTable relevantResults)
        {
            _relevantResults = relevantResults;
        }

        public ResultTable this[ResultType resultType]
        {
            get { return resultType == ResultType.RelevantResults ? _relevantResults : null; }
        }
    }

    public class ResultTable
    {
        private readonly List<object[]> _rows;
        private int _current = -1;

        internal ResultTable(List<object[]> rows)
        {
            _rows = rows;
        }

        public int TotalRows
        {
            get { return _rows.Count; }
        }

        public bool Read()
        {
            return ++_current < _rows.Count;
        }

        public object GetValue(int ordinal)
        {
            return _rows[_current][ordinal];
        }

        public string GetString(int ordinal)
        {
            return GetValue(ordinal) as string;
        }
    }
}
