/*
 * Gets or creates a Revit area plan view for a level and wraps it as a Dynamo plan view. ByLevel
 * and ByLevelAndSchemeName both go through the private constructor into InitAreaPlanView. That
 * method first tries to reuse an existing area plan on the level, optionally filtered by scheme
 * name, and only if none is found opens the transaction and creates a plan. Either way the
 * resulting view is bound to the node's trace. FromExisting wraps a plan without searching or
 * creating.
 */
using System;
using System.Linq;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.DesignScript.Geometry;
using Revit.GeometryReferences;
using DynamoServices;
using ZenviLin;
using ZenviLin.Compatibility;
using Autodesk.Revit.DB;

namespace ZenviLin
{
	[DynamoServices.RegisterForTrace]
	public class AreaPlanView : Revit.Elements.PlanView
	{				
		internal static AreaPlanView FromExisting(Autodesk.Revit.DB.ViewPlan plan, bool isRevitOwned)
		{
			if (plan == null)
				throw new System.ArgumentNullException("plan");

			var areaPlanView = new AreaPlanView(plan);
			areaPlanView.SetFieldValue("IsRevitOwned", isRevitOwned);
			return areaPlanView;
		}

		/// <summary>
		/// AreaPlanView constructor from existing element
		/// </summary>
		/// <param name="view">The existing element</param>
		private AreaPlanView(Autodesk.Revit.DB.ViewPlan view)
		{
			SafeInit(() => InitAreaPlanView(view));
		}

		/// <summary>
		/// AreaPlanView standard constructor.
		/// </summary>
		/// <param name="level">The view level.</param>
		/// <param name="schemeName">The area scheme name.</param>
		private AreaPlanView(Autodesk.Revit.DB.Level level, string schemeName = "")
		{
			SafeInit(() => InitAreaPlanView(level, schemeName));
		}

		private void InitAreaPlanView(Autodesk.Revit.DB.ViewPlan view)
		{
			this.InternalSetPlanView(view);
		}

		private void InitAreaPlanView(Autodesk.Revit.DB.Level level, string areaSchemeName = "")
		{
			var doc = DocumentManager.Instance.CurrentDBDocument;

			// Only views whose ViewType is AreaPlan are candidates; other plan views on the same
			// level are ignored.
			var existingViews =
				new FilteredElementCollector(doc).OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_Views).OfType<Autodesk.Revit.DB.ViewPlan>()
					.Where(vp => vp.ViewType == Autodesk.Revit.DB.ViewType.AreaPlan);

			// An empty scheme name accepts any area plan on the level. Otherwise the plan's scheme
			// name must match exactly, including case.
			Autodesk.Revit.DB.ViewPlan planView = existingViews.FirstOrDefault(plan => plan.LevelId == level.Id && (areaSchemeName == "" || plan.AreaScheme.Name == areaSchemeName));
				
			// Reusing a plan needs no transaction, so only the create branch opens one.
			if (planView != null)
			{
				this.InternalSetPlanView(planView);
				
				ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalElement);
			}
			else
			{
				TransactionManager.Instance.EnsureInTransaction(doc);

				Autodesk.Revit.DB.ViewPlan viewPlan;
				Autodesk.Revit.DB.ElementId areaSchemeId;

				// If the scheme name is empty or not found, the plan is made under the document's
				// first area scheme instead of failing.
				if (areaSchemeName == "" ||  !GetAreaSchemeId(doc, areaSchemeName, out areaSchemeId))
					viewPlan = Autodesk.Revit.DB.ViewPlan.CreateAreaPlan(doc, new FilteredElementCollector(doc).OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_AreaSchemes).First().Id, level.Id);
				else
					viewPlan = Autodesk.Revit.DB.ViewPlan.CreateAreaPlan(doc, areaSchemeId, level.Id);
				
				this.InternalSetPlanView(viewPlan);


				TransactionManager.Instance.TransactionTaskDone();

				ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalElement);
			}
		}

		/// <summary>
		/// Looks up a scheme by name while ignoring case, so "gross building" finds a scheme named
		/// "Gross Building". On a miss it returns false with a null id, and the caller then falls
		/// back to the first scheme.
		/// </summary>
		private bool GetAreaSchemeId(Autodesk.Revit.DB.Document doc, string areaSchemeName, out Autodesk.Revit.DB.ElementId areaSchemeId)
		{
			var areaSchemes =
				new FilteredElementCollector(doc).OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_AreaSchemes).OfType<Autodesk.Revit.DB.AreaScheme>();

			var areaScheme = areaSchemes.FirstOrDefault(a => a.Name.ToLower() == areaSchemeName.ToLower());

			if (areaScheme == null)
			{
				areaSchemeId = null;

				return false;
			}
			else
			{
				areaSchemeId = areaScheme.Id;

				return true;
			}			
		}


		/// <summary>
		/// Get or create an area plan view for a level.
		/// </summary>
		/// <param name="level">The view level.</param>
		/// <returns>The area plan view.</returns>
		public static AreaPlanView ByLevel(Revit.Elements.Level level)
		{
			if (level == null)
				throw new ArgumentNullException("level");

			// An empty scheme name means any existing area plan on the level is reused, and a new
			// plan is made under the document's first area scheme.
			return new AreaPlanView((Autodesk.Revit.DB.Level)level.InternalElement, "");
		}

		public static AreaPlanView ByLevelAndSchemeName(Revit.Elements.Level level, string schemeName)
		{
			if (level == null)
				throw new ArgumentNullException("level");

			return new AreaPlanView((Autodesk.Revit.DB.Level)level.InternalElement, schemeName);
		}
	}
}
