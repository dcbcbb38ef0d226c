/*
 * Evaluates one makefile condition against a PropertySetter. Eval reads the named setting and
 * tests it against Value with an equality or containment operator. Strings are compared as text,
 * while IEnum, Platform, Exporter and Language values use their own Match for equality and their
 * EnumToString text for containment. A missing setting makes the condition false whatever the
 * operator.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;
using ProjectGenerator.Independent;
using RSG.Base.Extensions;

namespace ProjectGenerator
{
    public class MakeCondition
    {
        #region Properties and Associated Member Data

        public String Setting { get; set; }
        public String  Condition { get; set; }
        private MakeRelationalOperator Operator { get; set; }
        public String Value { get; set; }

        /// <summary>
        /// The field: target puts CopyNotClone on the property's backing field rather than on the
        /// property.
        /// </summary>
        [field: CopyNotClone]
        private IUniversalLog Log { get; set; }
        #endregion Properties and Associated Member Data

        #region Constructors

        //DO NOT remove This is constructed when its deserialised
        public MakeCondition()
        {
        }


        public MakeCondition(IUniversalLog log, String setting, MakeRelationalOperator op, String value)
        {
            this.Setting = setting;
            this.Operator = op;
            this.Value = value;
            this.Log = log;
        }
        

        public MakeCondition(IUniversalLog log, String condition, String setting, String op, String value)
            : this(log ,setting, MakeRelationalOperatorExtensions.Create(log, op), value)
        {
            // Condition is stored with all whitespace removed; Eval does not read it.
            this.Condition = condition.StripAllWhitespace();
        }
	
        #endregion Constructors

        #region Public Methods

        public Boolean Eval(PropertySetter target)
        {
            Object property = target.GetProperty(this.Setting);
            if (property != null)
            {
                Boolean equal = false;
                Boolean contains = false;
                String value = String.Empty;
                // validEquals decides which result is needed. For Equals and NotEquals only equal
                // matters, and typed values leave value empty. For the containment operators,
                // equal stays false and value holds the text form.
                Boolean validEquals = (this.Operator == MakeRelationalOperator.Equals|| this.Operator == MakeRelationalOperator.NotEquals) ;
                if (property is String)
                {
                    value = property as String;
                    // The comparison ignores case, so 'Win64' equals 'win64'.
                    equal = validEquals && (0 == String.Compare(value, this.Value, true));
                }
                else if (property is IEnum)
                {
                    equal = validEquals && ((IEnum)property).Match(this.Value);
                    value = (!validEquals)?((IEnum)property).EnumToString():String.Empty;
                }
                else if (property is Platform)
                {
                    equal = validEquals && ((Platform)property).Match(this.Value);
                    value = (!validEquals)?((Platform)property).EnumToString():String.Empty;
                }
                else if (property is Exporter)
                {
                    equal = validEquals && ((Exporter)property).Match(this.Value);
                    value = (!validEquals)?((Exporter)property).EnumToString():String.Empty;
                }
                else if (property is Language)
                {
                    equal = validEquals && ((Language)property).Match(this.Value);
                    value = (!validEquals)?((Language)property).EnumToString():String.Empty;
                }
                else
                {
                    // An unsupported type leaves equal false and value empty. NotEquals then
                    // returns true, and NotContains returns true for any non-empty Value.
                    Log.Error("Error: Non supported MakeCondition compared against. {0}", property.GetType().ToString());
                }
                
                if(validEquals)
                {
                    switch (this.Operator)
                    {
                        case MakeRelationalOperator.Equals: return equal;
                        case MakeRelationalOperator.NotEquals: return !equal;
                        default: Log.Error("Error: invalid MakeEqualityOperator");  return  false;
                    }
                }


                // Containment is a case-insensitive substring test for Value within the property
                // text, e.g. property 'Win64' with Value 'win' satisfies Contains.
                contains = value.Contains(this.Value, StringComparison.OrdinalIgnoreCase);
                switch (this.Operator)
                {
                    case MakeRelationalOperator.Contains: return contains;
                    case MakeRelationalOperator.NotContains: return !contains;
                    default: Log.Error("Error: invalid MakeEqualityOperator");  return  false;
                }
            }
            return false;
        }

        
        #endregion Public Methods
    }
}
