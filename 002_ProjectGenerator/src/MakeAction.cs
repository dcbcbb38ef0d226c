/*
 * Applies one makefile-style assignment to a named setting on a PropertySetter. Run first expands
 * property references inside Value through ExpandValue, then reads the setting's current value. It
 * then chooses a behaviour from the Operator and the runtime type of that value: strings are
 * concatenated, string lists gain or change their last entry, bools are parsed, and other types
 * are rebuilt through a constructor. The log is a static property shared by every instance, and
 * each parameterised constructor assigns it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;
using ProjectGenerator.Independent;
using RSG.Base.Extensions;
using System.Text.RegularExpressions;
namespace ProjectGenerator
{
    public class MakeAction
    {
        #region Properties and Associated Member Data

        public String Setting { get; set; }
        public MakeAssignmentOperator Operator { get; set; }
        public String Value { get; set; }
        #endregion Properties and Associated Member Data

        #region Construcotrs

        static IUniversalLog Log { get; set; }

        //DO NOT removeThis is constructed when its deserialised
        public MakeAction()
        {
        }

        public MakeAction(IUniversalLog log, String setting, MakeAssignmentOperator op, String value)
        {
            this.Setting = setting;
            this.Operator = op;
            this.Value = value;
            Log = log;
        }

        /// <summary>
        /// An unrecognised operator token is logged by Create and becomes Invalid. The action still
        /// constructs, and Run reports it in its default branch.
        /// </summary>
        public MakeAction(IUniversalLog log, String setting, String op, String value)
            : this(log, setting, MakeAssignmentOperatorExtensions.Create(log, op), value)
        {
        }
        #endregion Constructors

        #region Public Methods

        public void Run(PropertySetter target)
        {
            try
            {
                String value = this.ExpandValue(target);
                Object property = target.GetProperty(this.Setting);
                switch (this.Operator)
                {
                    // On a string, Add and Append both concatenate the expanded value at the end.
                    // On a list, Add appends a new element in place, e.g. [a, b] += c gives [a, b,
                    // c], so no SetPropertyValue call is needed.
                    case MakeAssignmentOperator.Add:
                        if (property is String)
                        {
                            target.SetPropertyValue(this.Setting, property.ToString() + (String)value);
                        }
                        else if (property is List<String>)
                        {
                            (property as List<String>).Add(value);
                        }
                        else
                        {
                            Log.Warning("Unhandled Rule {0}", this.Setting);
                        }
                        break;
                    case MakeAssignmentOperator.Append:
                        if (property is String)
                        {
                            target.SetPropertyValue(this.Setting, property.ToString() + (String)value);
                        }
                        else if (property is List<String>)
                        {
                            //Handling Last condition with an empty list
                            if ((property as List<String>).Count() == 0)
                                Log.Error("Cannot append to an empty list {0} {1}", this.Setting, value);

                            // Append joins the value onto the last element instead: [a, b] << c
                            // gives [a, bc]. Order is kept by removing the last element and then
                            // re-adding the joined one.
                            String last = (property as List<String>).Last() + (String)value;

                            (property as List<String>).RemoveAt((property as List<String>).Count - 1);
                            (property as List<String>).Add(last);
                        }
                        else
                        {
                            Log.Warning("Unhandled Rule {0}", this.Setting);
                        }
                        break;
                    case MakeAssignmentOperator.Prepend:
                        if (property is String)
                        {
                            target.SetPropertyValue(this.Setting, (String)value + property.ToString());
                        }
                        else if (property is List<String>)
                        {
                            //Handling Last condition with an empty list
                            if ((property as List<String>).Count() == 0)
                                Log.Error("Cannot prepend to an empty list {0} {1}", this.Setting, value);

                            var last = (property as List<String>).Last();

                            // Prepend puts the value in front: [a, b] >> c gives [a, cb]. Only the
                            // last element changes.
                            String prepended = (String)value + last;
                            (property as List<String>).RemoveAt((property as List<String>).Count - 1);

                            (property as List<String>).Add(prepended);
                        }
                        else
                        {
                            Log.Warning("Unhandled Rule {0}", this.Setting);
                        }
                        break;
                    case MakeAssignmentOperator.Set:
                        // A null current value is treated as a string, so Set can give a value to
                        // a setting that has none yet.
                        if (property is String || property == null)
                        {
                            target.SetPropertyValue(this.Setting, (String)value);
                        }
                        else if (property is bool)
                        {
                            if (value.Contains("'"))
                                Log.Message("Not a bool");

                            // Boolean.Parse accepts only true or false, ignoring case. Anything
                            // else throws and is caught below.
                            target.SetPropertyValue(this.Setting, Boolean.Parse(value));
                        }
                        else if (property is List<String>)
                        {
                            List<String> formattedValues = new List<String>();
                            formattedValues.Add(value);
                            target.SetPropertyValue(this.Setting, formattedValues);
                        }
                        else
                        {
                            // Other types are rebuilt as a new object of the current value's type,
                            // through a constructor taking the string and false. A type without
                            // such a constructor makes Activator throw, and the catch logs it.
                            Object values = Activator.CreateInstance(property.GetType(), new object[] { (String)value, false });
                            target.SetPropertyValue(this.Setting, values);
                        }
                        break;
                    default:
                        Log.Error("An invalid setting MakeAssignmentOperator is being used for a makeaction {0}", this.ToString());
                        break;
                }
            }
            catch (Exception excp)
            {
                // Exceptions raised anywhere in Run, including parse and construction errors, are
                // logged here rather than rethrown.
                Log.ToolException(excp, "*** Make Action Exception ***\n===Msg===\n{0}\n===Stack trace===\n{1}", excp.Message, excp.StackTrace);
            }
        }

        /// <summary>
        /// Repeatedly replaces the first match of Makefile.BRACKETS_REGEX, whose groups 1 to 3 are
        /// the text before, the property name and the text after. It stops when nothing matches or
        /// a name cannot be resolved. Matching again from the start after each replacement expands
        /// every reference, including ones produced by an earlier substitution.
        /// </summary>
        private String ExpandValue(PropertySetter target)
        {
            String value = this.Value;
            Boolean expanded = true;
            do
            {
                Match match = Makefile.BRACKETS_REGEX.Match(value);
                if (match.Success)
                {
                    String pre = match.Groups[1].Value;
                    String expandMe = match.Groups[2].Value;
                    String post = match.Groups[3].Value;
                    Boolean pristine = false;
                    // A leading backtick inserts the property text exactly as stored. Otherwise
                    // the text is lower-cased and spaces become underscores, so 'My Game' is
                    // inserted as 'my_game'.
                    if (expandMe[0].Equals('`'))
                    {
                        expandMe = expandMe.Substring(1);
                        pristine = true;
                    }
                    Object toExpand = target.GetProperty(expandMe);
                    if (toExpand != null && toExpand is String)
                    {
                        if (pristine)
                        {
                            value = pre + (String)toExpand + post;
                        }
                        else
                        {
                            String lowerCaseValue = ((String)toExpand).ToLower();
                            lowerCaseValue = lowerCaseValue.Replace(" ", "_");
                            value = pre + lowerCaseValue + post;
                        }
                    }
                    else
                    {
                        // A missing or non-string property ends the loop, leaving that reference
                        // and any later ones unexpanded in the returned value.
                        Log.Error("Make Action {0} did not expand {1}", this.Value, expandMe);
                        expanded = false;
                    }
                }
                else
                {
                    expanded = false;
                }
            } while (expanded);
            return value;
        }
        #endregion Public Methods
    }
}
