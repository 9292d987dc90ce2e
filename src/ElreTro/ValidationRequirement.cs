/*
 * Checks one field value against a list of comparison values and returns an empty string on a pass
 * or an English failure message otherwise. The comparators "=" and "!=" compare strings; the
 * ordering comparators parse both sides as long integers. The check type, matched
 * case-insensitively against the ValidationTypes names, decides whether one matching value
 * suffices or every value must match. A static table, filled once by the static constructor,
 * supplies the comparator's wording for the message.
 */
using System;
using System.Collections.Generic;

/*
 * Class for field validation
 */
 namespace ElreTro {
    public class ValidationRequirement
    {
        /// <summary>
        /// Only the names matter: sCheckType is compared with ALL.ToString() and ANY.ToString()
        /// ignoring case, so "any" also selects ANY.
        /// </summary>
        public enum ValidationTypes {ALL, ANY};
        /// <summary>
        /// Maps each comparator to its wording in the failure message; Validate looks the
        /// comparator up here, and a comparator not in the table gives a plain message.
        /// </summary>
        public static readonly Dictionary<string, string> validationComparatorsTable;

        private List<String> saValues;
        private String sComparator;
        private String sCheckType;
        private String sMessage;

        /// <summary>
        /// Runs once before the class is first used, so the table is filled before any Validate
        /// call reads it.
        /// </summary>
        static ValidationRequirement()
        {
            Dictionary<string, string> validationComparatorsMap = new Dictionary<string,string>();
            validationComparatorsMap.Add("=", "must be equal to");
            validationComparatorsMap.Add("!=", "must not be equal to");
            validationComparatorsMap.Add(">", "must be greater than");
            validationComparatorsMap.Add("<", "must be less than");
            validationComparatorsMap.Add(">=", "must be greater than or equal to");
            validationComparatorsMap.Add("<=", "must be less than or equal to");
            validationComparatorsMap.Add("!>", "must not be greater than");
            validationComparatorsMap.Add("!<", "must not be less than");

            validationComparatorsTable = validationComparatorsMap;
        }

        /*
         * Constructor
         */
        public ValidationRequirement(List<String> saValues, String sComparator,
                String sCheckType) {
            this.saValues = saValues;
            this.sComparator = sComparator;
            this.sCheckType = sCheckType;
        }

        /*
         * Method to validate a field
         */
        public String Validate(String sFieldValue) {
            bool bCheck = true;

            // Check for null or empty
            if (String.IsNullOrEmpty(sFieldValue)) {
                // A null or empty field value fails, even when no values or comparator are set.
                bCheck = false;
            }

            // Check for values
            if (bCheck && saValues != null && saValues.Count > 0
                    && !String.IsNullOrEmpty(sComparator)) {
                // With values and a comparator present the result starts failed and only the
                // check-type rules below can pass it; without them a non-empty value passes.
                bCheck = false;
                for (int n = 0; n < saValues.Count; n++) {
                    bool bCheckIndividual = false; // individual check
                    // Equals here is ordinal and case-sensitive; an "=" that does not match falls
                    // into the numeric branch, where no ordering comparator applies, so it stays
                    // unmatched.
                    String sValue = saValues[n];

                    // Check with Strings
                    if (sComparator.Equals("=") && sFieldValue.Equals(sValue)) {
                        bCheckIndividual = true;
                    } else if (sComparator.Equals("!=")
                            && !sFieldValue.Equals(sValue)) {
                        bCheckIndividual = true;
                    } else {
                        // Check with numbers
                        try {

                            // A value or field that is not a long, or lies outside its range,
                            // throws and is swallowed, leaving this value unmatched; "15" against
                            // "10" with ">" matches.
                            long lValue = long.Parse(sValue);
                            long lFieldValue = long.Parse(sFieldValue);

                            // "!>" is tested as <= and "!<" as >=, so each pair accepts the same
                            // values.
                            if ((sComparator.Equals(">") && lFieldValue > lValue)
                                    || (sComparator.Equals("<") && lFieldValue < lValue)
                                    || (sComparator.Equals(">=") && lFieldValue >= lValue)
                                    || (sComparator.Equals("<=") && lFieldValue <= lValue)
                                    || (sComparator.Equals("!>") && lFieldValue <= lValue)
                                    || (sComparator.Equals("!<") && lFieldValue >= lValue)) {
                                bCheckIndividual = true;
                            }
                        } catch (Exception) {
                        }
                    }

                    // Set check for type any
                    if (String.Equals(sCheckType, ValidationTypes.ANY.ToString(), StringComparison.OrdinalIgnoreCase)) {
                        // ANY passes at the first matching value; if none matches the result stays
                        // failed.
                        if (bCheckIndividual) {
                            bCheck = true;
                            break;
                        }
                    }

                    // Set check for type all
                    if (String.Equals(sCheckType, ValidationTypes.ALL.ToString(), StringComparison.OrdinalIgnoreCase) && !bCheckIndividual) {
                        bCheck = false;
                        break;
                    }

                    if (String.Equals(sCheckType, ValidationTypes.ALL.ToString(), StringComparison.OrdinalIgnoreCase)) {
                        // ALL passes only once the last value has matched, so values "10" and "20"
                        // with ">" and field "15" fail at "20". A check type that is neither name
                        // leaves the result failed.
                        if (bCheckIndividual && (n == (saValues.Count - 1))) {
                            bCheck = true;
                        }
                    }
                }
            }

            if (bCheck) {
                return "";
            }

            String sValidationMessage = "";
            String sMappedComparator = null;
            // With no known comparator or no values, there is nothing to compare with to name.
            if (sComparator == null || !validationComparatorsTable.TryGetValue(sComparator, out sMappedComparator)
                    || saValues == null || saValues.Count == 0) {
                return "Value is not valid.";
            }
            // A known comparator with values gives e.g. "Value must be greater than 10".
            sValidationMessage += "Value ";
            sValidationMessage += sMappedComparator;
            sValidationMessage += " ";

            if (saValues.Count == 1) {
                sValidationMessage += saValues[0];
            } else {
                // Several values follow this heading, each after a CRLF, for ALL as well as ANY.
                sValidationMessage += "one of the following:";
                for (int i = 0; i < saValues.Count; i++) {
                    sValidationMessage += "\r\n";
                    sValidationMessage += saValues[i];

                }
            }
            return sValidationMessage;
        }

        /*
         * Getters And Setters
         */

        public List<String> getValues() {
            return saValues;
        }

        public void setValues(List<String> values) {
            this.saValues = values;
        }

        public String getComparator() {
            return sComparator;
        }

        public void setComparator(String comparator) {
            this.sComparator = comparator;
        }

        public String getMessage() {
            return sMessage;
        }

        public void setMessage(String message) {
            this.sMessage = message;
        }

        public String getCheckType() {
            return sCheckType;
        }

        public void setCheckType(String checkType) {
            this.sCheckType = checkType;
        }
    }
} // Namespace
