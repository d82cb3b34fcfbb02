/*
 * Gives Revit 2020 unit helpers: a Dynamo-to-host length factor using the older UnitType API, and
 * a check for whether the running Revit predates version 2021.
 */
using Autodesk.Revit.DB;
using Revit.GeometryConversion;

namespace ZenviLin.Compatibility
{
    public class R2020Compatibility
    {
        private const int RevitApiNewUnitsVersion = 2021;
        
        public static double UnitConverterToHostFactorLength2020()
        {
            return UnitConverter.DynamoToHostFactor(UnitType.UT_Length);
        }

        public static bool CheckIfUseUnitType(Document doc)
        {
            // The application's version string is parsed as a short, so "2020" gives true and
            // "2021" gives false.
            return (System.Convert.ToInt16(doc.Application.VersionNumber) < RevitApiNewUnitsVersion);
        }
    }
}
