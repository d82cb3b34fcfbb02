/*
 * Creates and adjusts Revit walls and wall-hosted family instances from Dynamo geometry, always
 * against the current Revit document held by DocumentManager. Each method makes its Revit edits
 * between EnsureInTransaction and TransactionTaskDone. ByCurveAndLocation and ByProfile convert
 * lengths between Dynamo and Revit units. They pick the factor through the R2020Compatibility
 * check, then wrap the created Revit walls back into Dynamo elements. CurveListNormal and
 * CurveDirection serve only ByProfile, to decide whether the new wall is flipped.
 */
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitConverter = Revit.GeometryConversion.UnitConverter;

namespace ZenviLin
{
    public static class Wall
    {
        [NodeCategory("ZenviLin")]
        public static Revit.Elements.Wall AllowDisallowJoins(Revit.Elements.Wall wall, bool allow)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);

            // The as cast yields null when the wrapped element is not a Revit DB wall.
            var revitWall = wall.InternalElement as Autodesk.Revit.DB.Wall;

            if (allow)
            {
                // Ends 0 and 1 are the two ends of the wall's location curve, so both ends are
                // changed together.
                WallUtils.AllowWallJoinAtEnd(revitWall, 0);
                WallUtils.AllowWallJoinAtEnd(revitWall, 1);
            }
            else
            {
                WallUtils.DisallowWallJoinAtEnd(revitWall, 0);
                WallUtils.DisallowWallJoinAtEnd(revitWall, 1);
            }

            TransactionManager.Instance.TransactionTaskDone();
            // Returns the same wrapper that was passed in, so the node can be chained.
            return wall;
        }

        /// <summary>
        /// Dynamo-to-host length factor through SpecTypeId, used when CheckIfUseUnitType returns
        /// false.
        /// </summary>
        private static double UnitConverterToHostFactorLength2022()
        {
            return UnitConverter.DynamoToHostFactor(SpecTypeId.Length);
        }

        [NodeCategory("ZenviLin")]
        public static Revit.Elements.Wall[] ByCurveAndLocation(
            Autodesk.DesignScript.Geometry.Curve curve, double height,
            Revit.Elements.Level level, Revit.Elements.WallType wallType,
            string locationLine, bool flip = true)
        {
            var revitWallType = wallType.InternalElement as Autodesk.Revit.DB.WallType;

            // The width is read from the type in Revit's internal length units, not Dynamo units.
            var width = revitWallType.Width;

            // locator is the signed fraction of the wall width to offset the input curve by, and
            // wallFunction is the integer later written to WALL_KEY_REF_PARAM. A locationLine
            // matching no case keeps both at 0, the same as the centerline group.
            double locator = 0.0;
            int wallFunction = 0;
            switch (locationLine)
            {
                case "Centerline":
                case "Wall Centerline":
                case "Core Centerline":
                case "0":
                case "1":
                    locator = 0.0;
                    wallFunction = 0;
                    break;
                case "Finish Face: Exterior":
                case "Exterior":
                case "Core Face: Exterior":
                case "2":
                case "4":
                    locator = 0.5;
                    wallFunction = 2;
                    break;
                case "Finish Face: Interior":
                case "Interior":
                case "Core Face: Interior":
                case "3":
                case "5":
                    locator = -0.5;
                    wallFunction = 3;
                    break;
            }

            var doc = DocumentManager.Instance.CurrentDBDocument;

            // ftFactor is the reciprocal of the Dynamo-to-host length factor. Multiplying a host
            // length by it gives Dynamo units, and dividing a Dynamo length by it gives host
            // units.
            var ftFactor = ZenviLin.Compatibility.R2020Compatibility.CheckIfUseUnitType(doc) ?
                1.0 / ZenviLin.Compatibility.R2020Compatibility.UnitConverterToHostFactorLength2020() :
                1.0 / UnitConverterToHostFactorLength2022();

            // Example: a width of 0.8 host units with locator 0.5 gives offsetDist 0.4, half the
            // width, with the side chosen by the sign of locator. The centerline cases give 0 and
            // no offset.
            var offsetDist = width * locator;

            // Converts the host-unit offset into Dynamo units so it matches the Dynamo curve being
            // offset.
            var unhostedOffset = offsetDist * ftFactor;

            var offsetCurve = Curve.SmartOffset(curve, unhostedOffset);

            var walls = new List<Autodesk.Revit.DB.Wall>();
            TransactionManager.Instance.EnsureInTransaction(doc);
            // Each exploded segment of the offset curve becomes its own Revit wall, so a polycurve
            // input returns several walls. OfType drops exploded parts that are not curves.
            foreach (var c in offsetCurve.Explode().OfType<Autodesk.DesignScript.Geometry.Curve>())
            {
                // Height is divided by ftFactor to turn Dynamo units into host units. The base
                // offset is 0, flip comes from the argument, and the wall is non-structural.
                var wall = Autodesk.Revit.DB.Wall.Create(
                    doc,
                    c.ToRevitType(true),
                    new ElementId(wallType.Id),
                    new ElementId(level.Id),
                    height / ftFactor, 0, flip, false
                    );
                walls.Add(wall);
            }
            // The creation transaction is closed before the parameter pass below. That pass opens
            // its own transaction for each wall that needs a change.
            TransactionManager.Instance.TransactionTaskDone();

            foreach (var wall in walls)
            {
                // The parameter is read first and written only when it differs from wallFunction,
                // so walls already at the wanted value get no transaction.
                var funcParam = wall.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM);
                var origFunction = funcParam.AsInteger();
                if (origFunction == wallFunction)
                {
                    continue;
                }
                TransactionManager.Instance.EnsureInTransaction(doc);
                funcParam.Set(wallFunction);
                TransactionManager.Instance.TransactionTaskDone();
            }

            // Wraps the new Revit walls as Dynamo elements; the false argument marks them as not
            // owned by Revit.
            return walls.Select(iw => ElementWrapper.ToDSType(iw, false) as Revit.Elements.Wall).ToArray();
        }

        public static Revit.Elements.FamilyInstance InsertDoorOrWindow(
            Revit.Elements.Wall wall,
            Autodesk.DesignScript.Geometry.Point placementPoint,
            Revit.Elements.FamilyType familyType,
            Revit.Elements.Level level)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);
            // A family symbol must be active before an instance of it can be placed, so an
            // inactive type is activated inside the same transaction.
            var fs = familyType.InternalElement as Autodesk.Revit.DB.FamilySymbol;
            if (!fs.IsActive)
                fs.Activate();
            // The wall is passed as host and the point is converted to Revit units by ToXyz(true).
            // The level cast yields null if the wrapped element is not a Revit level.
            var revitFamInst = doc.Create.NewFamilyInstance(
                placementPoint.ToXyz(true),
                fs,
                wall.InternalElement,
                level.InternalElement as Autodesk.Revit.DB.Level,
                StructuralType.NonStructural
            );
            TransactionManager.Instance.TransactionTaskDone();
            return ElementWrapper.ToDSType(revitFamInst, false) as Revit.Elements.FamilyInstance;
        }

        /// <summary>
        /// Creates a wall from a Curve profile.
        /// </summary>
        /// <param name="profile">A Closed Curve, or list of non-overlapping, non colinear curves that form a loop.</param>
        /// <param name="wallType">The Wall Type for the new wall.</param>
        /// <param name="level">The level to host the new wall.</param>
        /// <param name="baseOffset">The offset from the level to the base of the new wall.</param>
        [NodeCategory("ZenviLin")]
        public static Revit.Elements.Wall ByProfile(
            Autodesk.DesignScript.Geometry.Curve[] profile,
            Revit.Elements.WallType wallType,
            Revit.Elements.Level level,
            double baseOffset = 0.0
            )
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            // Unlike ByCurveAndLocation, this keeps the direct Dynamo-to-host factor, so Dynamo
            // lengths are multiplied by it.
            var hostFactor = ZenviLin.Compatibility.R2020Compatibility.CheckIfUseUnitType(doc) ?
                ZenviLin.Compatibility.R2020Compatibility.UnitConverterToHostFactorLength2020() :
                UnitConverter.DynamoToHostFactor(SpecTypeId.Length);

            TransactionManager.Instance.EnsureInTransaction(doc);
            // Builds the wall from the profile loop as non-structural; base offset and height are
            // adjusted afterwards through parameters.
            var newWall = Autodesk.Revit.DB.Wall.Create(
                doc,
                ConvertExtensions.ToCurveList(profile),
                new ElementId(wallType.Id),
                new ElementId(level.Id),
                false
                );

            var baseParameter = newWall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
            // Example: with a factor h, a baseOffset of 2 Dynamo units is stored as 2 times h in
            // host units.
            baseParameter.Set(baseOffset * hostFactor);
            var topParameter = newWall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);

            Revit.Elements.Wall dsWall;

            // A valid element id here means the top is attached to a level. It is cleared to make
            // the wall unconnected, and the height then comes from the profile's vertical extent.
            if (topParameter.AsElementId() != ElementId.InvalidElementId)
            {
                //Unattached
                topParameter.Set(ElementId.InvalidElementId);
                var unconnectedHeight = newWall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);

                Autodesk.DesignScript.Geometry.BoundingBox profileBox = Autodesk.DesignScript.Geometry.BoundingBox.ByGeometry(profile);
                // Example: a profile spanning Z from 0 to 3 gives profileHeight 3, stored as 3
                // times hostFactor.
                double profileHeight = profileBox.MaxPoint.Z - profileBox.MinPoint.Z;
                unconnectedHeight.Set(profileHeight * hostFactor);
            }

            TransactionManager.Instance.TransactionTaskDone();
            // The creation and parameter edits are committed before the wrapper is made and before
            // the flip check starts its own transaction.
            TransactionManager.Instance.ForceCloseTransaction();
            dsWall = ElementWrapper.ToDSType(newWall, false) as Revit.Elements.Wall;

            TransactionManager.Instance.EnsureInTransaction(doc);
            // Any exception from reading the orientation, computing the normal or flipping is
            // ignored, and the wall is still returned unflipped.
            try
            {
                var normal = newWall.Orientation;
                var curveListNormal = CurveListNormal(profile);
                // A negative dot product means the wall orientation points against the profile's
                // winding normal, so the wall is flipped to match it.
                if (normal.DotProduct(curveListNormal) < 0.0)
                    newWall.Flip();
            }
            catch (Exception)
            {
            }
            TransactionManager.Instance.TransactionTaskDone();
            return dsWall;
        }

        /// <summary>
        /// Sums the normalized cross products of each curve's chord with the next curve's chord,
        /// wrapping from the last curve to the first, then normalizes the sum. Example: a
        /// counterclockwise unit square in the XY plane gives chords (1,0,0), (0,1,0), (-1,0,0) and
        /// (0,-1,0). Every adjacent cross product is (0,0,1), so the result is (0,0,1).
        /// </summary>
        private static XYZ CurveListNormal(Autodesk.DesignScript.Geometry.Curve[] profile)
        {
            XYZ normalSum = XYZ.Zero;
            for (int i = 0; i < profile.Length; i++)
            {
                var curve = profile[i];
                var nextCrv = profile[(i + 1) % profile.Length];
                var curveVec = CurveDirection(curve);
                var nextCrvVec = CurveDirection(nextCrv);
                normalSum +=curveVec.CrossProduct(nextCrvVec).Normalize();
            }
            return normalSum.Normalize();
        }

        /// <summary>
        /// Returns the chord from start point to end point in Revit units, not the tangent, so for
        /// an arc it is the straight line between its ends.
        /// </summary>
        private static XYZ CurveDirection(Autodesk.DesignScript.Geometry.Curve c)
        {
            XYZ pt1 = c.StartPoint.ToXyz(true);
            XYZ pt2 = c.EndPoint.ToXyz(true);
            return new XYZ(pt2.X - pt1.X, pt2.Y - pt1.Y, pt2.Z - pt1.Z);
        }
    }
    
}
