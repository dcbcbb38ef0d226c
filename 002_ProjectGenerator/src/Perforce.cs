using P4API;
using System;
using System.Linq;
using System.Text.RegularExpressions;

using RSG.SourceControl.Perforce;
using RSG.SourceControl.Perforce.Util;

namespace ProjectGenerator
{
    /// <summary>
    /// A small class for managing Perforce operations.
    /// </summary>
    public class Perforce
    {
        /// <summary>
        /// Find an existing changelist in Perforce with the given description and return
        /// its changelist number... or returns 0 if one cannot be found.
        /// </summary>
        /// <param name="p4">Perforce connection to use.</param>
        /// <param name="description">Description to search for.</param>
        /// <returns>changelist number, or 0 if does not exist.</returns>
        public static uint FindExistingChangelist(P4 p4, String description)
        {
            // 0 means not found, because it is never a valid changelist number.
            uint changelist = 0;

            // Remove all whitespace from the descriptions so that differently spaced descriptions still match.
            string descriptionWithSpacesRemoved = Regex.Replace(description, @"\s+", String.Empty).Trim();
            // Only this user's pending changelists on the current client are searched.
            P4RecordSet result = p4.Run("changes", "-s", "pending", "-u", p4.User, "-c", p4.Client);
            foreach (P4Record record in result)
            {
                string thisDescription = Regex.Replace(RecordParser.GetStringField(record, "desc"), @"\s+", String.Empty).Trim();

                if (thisDescription == descriptionWithSpacesRemoved)
                {
                    string cl = RecordParser.GetStringField(record, "change");
                    // The first match with a parseable number wins. If TryParse fails, changelist
                    // is reset to 0 and the search continues.
                    if (String.IsNullOrEmpty(cl) == false && System.UInt32.TryParse(cl, out changelist))
                    {
                        break;
                    }
                }
            }

            return changelist;
        }
    }
}
