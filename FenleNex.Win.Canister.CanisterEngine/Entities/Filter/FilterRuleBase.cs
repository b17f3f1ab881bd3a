/*
 * Holds the members shared by filter rules and combines a rule's own verdict with the verdict of
 * the rule linked after it. Operator and comparison are kept in nullable backing fields, so
 * assigning NONE stores null. With null values ignored by the serializer, a NONE value then drops
 * out of the JSON. The public properties read null back as the enum default.
 */
using Newtonsoft.Json;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;

namespace FenleNex.Win.Canister.CanisterEngine.Entities.Filter
{
    public class FilterRuleBase
    {

        [JsonProperty(PropertyName = "filterRule")]
        public string FilterRule { get; set; }

        /// <summary>
        /// Written and read through EnumToEnumDescriptionConverter, so the JSON holds the
        /// Description text such as "and" rather than the member name.
        /// </summary>
        [JsonProperty(PropertyName = "operator")]
        [JsonConverter(typeof(EnumToEnumDescriptionConverter))]
        private FilterRuleOperator? _operator;
        [JsonIgnore]
        public FilterRuleOperator Operator
        {
            get { return _operator != null ? (FilterRuleOperator)_operator : default(FilterRuleOperator); }
            set
            {
                // NONE is stored as null so the serializer can omit it.
                if (value == FilterRuleOperator.NONE)
                    _operator = null;
                else
                    _operator = value;
            }
        }

        [JsonProperty(PropertyName = "comparison")]
        [JsonConverter(typeof(EnumToEnumDescriptionConverter))]
        private FilterRuleComparisonType? _comparisonType;
        [JsonIgnore]
        public FilterRuleComparisonType ComparisonType
        {
            get { return _comparisonType != null ? (FilterRuleComparisonType)_comparisonType : default(FilterRuleComparisonType); }
            set
            {
                if (value == FilterRuleComparisonType.NONE)
                    _comparisonType = null;
                else
                    _comparisonType = value;
            }
        }

        /// <summary>
        /// Rules form a singly linked chain; evaluation and deep copy follow it recursively.
        /// </summary>
        [JsonProperty(PropertyName = "linkedRule")]
        public IFilterRule LinkedFilterRule { get; set; }

        /// <summary>
        /// Combines nullable verdicts, where null means no verdict. Own true, linked false with AND
        /// gives false; with OR gives true. A null own verdict returns the linked verdict
        /// unchanged. A linked rule whose Operator is NONE arrives as NONE, not null, so with both
        /// verdicts present it yields false.
        /// </summary>
        public bool? Passes(bool? rulePasses, bool? linkedRulePasses, FilterRuleOperator? frOperator)
        {
            if (rulePasses != null)
            {
                if (linkedRulePasses != null && frOperator != null)
                {
                    switch (frOperator)
                    {
                        case FilterRuleOperator.AND: return rulePasses & linkedRulePasses;
                        case FilterRuleOperator.OR: return rulePasses | linkedRulePasses;
                        default: return false;
                    }
                }
                else
                    return rulePasses;
            }
            else
                return linkedRulePasses;
        }
    }
}
