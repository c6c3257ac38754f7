/*
 * Decides whether a parameter matches a search by looking for each non-empty term in its
 * lowercased id, description and user description, needing any one term or, with matchAllTerms,
 * every term.
 */
using System;
using System.Linq;

namespace BelsaBex.Ots.Parameters
{
    public class ParameterSearch : IParameterSearch
    {
        public bool ShowThisParameter(IParameter parameter, string[] terms, bool matchAllTerms = false)
        {
            var usedTerms = terms.Where(t => !string.IsNullOrEmpty(t)).ToArray();
            // With no usable terms, every parameter is shown.
            if (usedTerms.Length == 0)
            {
                return true;
            }

            var texts = new[] { parameter.ParameterId, parameter.Description, parameter.UserDescription }
                .Where(t => !string.IsNullOrEmpty(t))
                .Select(t => t.ToLowerInvariant())
                .ToArray();
            Func<string, bool> isFound = term => texts.Any(t => t.Contains(term));
            return matchAllTerms ? usedTerms.All(isFound) : usedTerms.Any(isFound);
        }
    }
}
