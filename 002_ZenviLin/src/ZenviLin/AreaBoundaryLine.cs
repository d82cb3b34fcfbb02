/*
 * Draws an area boundary line for a Dynamo curve in an area plan view, inside the shared
 * transaction, and returns it wrapped as a Dynamo ModelCurve.
 */
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.Exceptions;
using Revit.GeometryReferences;
using DynamoServices;
using ZenviLin;
using ZenviLin.Compatibility;
using Autodesk.Revit.DB;

namespace ZenviLin
{
	public static class AreaBoundaryLine
	{		
		public static Revit.Elements.ModelCurve ByCurveAndView(Autodesk.DesignScript.Geometry.Curve curve, Revit.Elements.Element areaPlanView)
		{
			Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

			TransactionManager.Instance.EnsureInTransaction(doc);

			// A view that is not a ViewPlan yields null here, and the next line then throws when
			// it reads SketchPlane.
			Autodesk.Revit.DB.ViewPlan view = areaPlanView.InternalElement as Autodesk.Revit.DB.ViewPlan;

			Autodesk.Revit.DB.ModelCurve modelCurve = doc.Create.NewAreaBoundaryLine(view.SketchPlane, curve.ToRevitType(), view);             

			TransactionManager.Instance.TransactionTaskDone();				

			return modelCurve.ToDSType(false) as Revit.Elements.ModelCurve;			
		}
	}
}
