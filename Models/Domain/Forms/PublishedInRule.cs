/*
 * Branching rule data: sort position, referenced field ID, comparison operator and value, plus a
 * list of field strings.
 */
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Models.Domain.Forms
{
	public class PublishedInRule : IBranchingRule
	{
        public int SortOrder { get; set; }

        public string FieldReferenceId { get; set; }
		public RuleOperator Operator { get; set; }
		public string FieldValue { get; set; }

		public IList<string> Fields { get; set; }
	}
}
