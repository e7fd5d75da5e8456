using service.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;


namespace service
{
    /// <summary>
    /// Static helpers for WMI queries. On no match they log, store the same text in
    /// varglobal.result and return null or an empty list instead of throwing. varglobal.result is
    /// not cleared on success.
    /// </summary>
    public class WMIUtilities
    {
        /// <summary>
        /// Returns a ManagementObject belonging to the given parameters. 
        /// To leave the ManagementScope up to the caller, you must specify null.
        /// </summary>
        /// <param name="propertyName">The name of the property that the given value will be applied to.</param>
        /// <param name="propertyValue">The value that the found object must possess.</param>
        /// <param name="className">The WMI class of the return object.</param>
        /// <param name="scope">The ManagementScope of the search. 
        /// To leave it up to the caller, specify null.</param>
        /// <returns></returns>
        public static ManagementObject GetObjectByProperty(string propertyName, string propertyValue,
            string className, ManagementScope scope)
        {
            ManagementObject returnObject = null;

            //Format propertyName for WQL
            string propertyNameFormatted = propertyName.Replace("\\", "\\\\");
            // The value goes inside a quoted WQL string, where backslash and double quote are escaped.
            string propertyValueFormatted = propertyValue.Replace("\\", "\\\\").Replace("\"", "\\\"");


            // For example, className "Win32_Service", propertyName "Name" and value "x" give
            // SELECT * FROM Win32_Service WHERE Name="x".
            string query = string.Format(CultureInfo.InvariantCulture,
                "SELECT * FROM {0} WHERE {1}=\"{2}\"",
                className, propertyNameFormatted, propertyValueFormatted);

            SelectQuery selectQuery = new SelectQuery(query);

            // A null scope makes the searcher use its default scope.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, selectQuery))
            {
                using (ManagementObjectCollection wmiObject = searcher.Get())
                {
                    // Count runs through the results; GetFirstObjectFromCollection then reads them
                    // again.
                    if (wmiObject.Count == 0)
                    {
                        Utilities.log(string.Format(CultureInfo.CurrentCulture,
                            "No {0} could be found with {1} = \"{2}\"",
                            className, propertyNameFormatted, propertyValue));

                        
                        service.Utility.varglobal.result = string.Format(CultureInfo.CurrentCulture,
                            "No {0} could be found with {1} = \"{2}\"",
                            className, propertyNameFormatted, propertyValue);
                    }
                    else
                        returnObject = GetFirstObjectFromCollection(wmiObject);
                    
                    return returnObject;
                }
            }
        }

        /// <summary>
        /// Returns a ManagementObject belonging to the given parameters. 
        /// To leave the ManagementScope up to the caller, you must specify null.
        /// </summary>
        /// <param name="propertyName">The name of the property that the given value will be applied to.</param>
        /// <param name="propertyValue">The value that the found object must possess.</param>
        /// <param name="className">The WMI class of the return object.</param>
        /// <param name="scope">The ManagementScope of the search. 
        /// To leave it up to the caller, specify null.</param>
        /// <returns></returns>
        public static ManagementObject GetObjectByProperty(string propertyName, string propertyValue,
            string className, string[] propertiesToLoad, ManagementScope scope)
        {
            ManagementObject returnObject = null;

            //Format propertyName for WQL
            string propertyNameFormatted = propertyName.Replace("\\", "\\\\");
            // The value goes inside a quoted WQL string, where backslash and double quote are escaped.
            string propertyValueFormatted = propertyValue.Replace("\\", "\\\\").Replace("\"", "\\\"");


            // propertiesToLoad is joined with commas: {"Name","State"} gives SELECT Name,State
            // FROM the class. A null array makes String.Join throw ArgumentNullException.
            string query = string.Format(CultureInfo.InvariantCulture,
                "SELECT {3} FROM {0} WHERE {1}=\"{2}\"",
                className, propertyNameFormatted, propertyValueFormatted, String.Join(",", propertiesToLoad));

            SelectQuery selectQuery = new SelectQuery(query);

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, selectQuery))
            {
                using (ManagementObjectCollection wmiObject = searcher.Get())
                {
                    if (wmiObject.Count == 0)
                    {
                        Utilities.log(string.Format(CultureInfo.CurrentCulture,
                            "No {0} could be found with {1} = \"{2}\"",
                            className, propertyNameFormatted, propertyValue));


                        service.Utility.varglobal.result = string.Format(CultureInfo.CurrentCulture,
                            "No {0} could be found with {1} = \"{2}\"",
                            className, propertyNameFormatted, propertyValue);
                    }
                    else
                        returnObject = GetFirstObjectFromCollection(wmiObject);

                    return returnObject;
                }
            }
        }


        /// <summary>
        /// Returns an array of ManagementBaseObjects: 
        /// to leave the ManagementScope up to the caller, you must specify null.
        /// </summary>
        /// <param name="className">The WMI class of the return object.</param>
        /// <param name="scope">The ManagementScope of the search. 
        /// To leave it up to the caller, specify null.</param>
        /// <returns></returns>
        public static List<ManagementBaseObject> GetObjectCollection(string className, ManagementScope scope)
        {
            List<System.Management.ManagementBaseObject> returnObjectCollection = new List<System.Management.ManagementBaseObject>();

            string query = string.Format(CultureInfo.InvariantCulture,
                "SELECT * FROM {0}", className);

            SelectQuery selectQuery = new SelectQuery(query);

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, selectQuery))
            {
                using (ManagementObjectCollection wmiObjects = searcher.Get())
                {
                    // Always returns a list, empty when nothing matches, never null.
                    if (wmiObjects.Count == 0 || wmiObjects == null)
                    {
                        Utilities.log(string.Format(CultureInfo.CurrentCulture,
                            "No {0} could be found",className));

                        service.Utility.varglobal.result = string.Format(CultureInfo.CurrentCulture,
                                                                          "No {0} could be found",className);

                        return returnObjectCollection;
                    }

                    foreach (ManagementBaseObject wmiObject in wmiObjects)
                    {
                        returnObjectCollection.Add(wmiObject);
                    }

                    return returnObjectCollection;
                }
            }
        }

        /// <summary>
        /// Returns the first object in a ManagementObjectCollection (if any). 
        /// If there are no objects in the collection, returns null.
        /// </summary>
        /// <param name="collection">The collection to retrieve the first object from.</param>
        /// <returns>The first object in the collection, if any.</returns>
        public static ManagementObject GetFirstObjectFromCollection(ManagementObjectCollection collection)
        {
            // An empty collection is only logged; the loop then doesn't run and null is returned.
            // With several matches only the first is returned.
            if (collection.Count == 0)
            {
                Utilities.log("The collection contains no objects");
            }

            foreach (ManagementObject wmiObject in collection)
            {
                return wmiObject;
            }

            return null;
        }
    }
}
