/*
 * Collects helper routines for a Revit add-in. The commands here act on an open document: they
 * write handing values onto family instances, show a report of a selected element's parameters,
 * and turn picked elements or whole-model elements into stored conditions. Each command reads rows
 * from the add-in's data managers, builds Business objects from them, hands those objects to WPF
 * dialogs, and saves new conditions before refreshing the condition browser. Nested classes supply
 * gross area calculation, room lookups, text formatting and conversion, shared parameter creation,
 * and dialog helpers. Gross area work deletes a host's inserts inside a transaction that is rolled
 * back, with FailureHandler removing the warnings those deletions raise.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Forms = System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace QuaveVex.Revit.XRAY.Helpers
{
	/// <summary>
	/// The only static state lives in nested classes: RoomSupport.roomAvailableKeys, the cached
	/// category range in LabUtils, and the entropy bytes in Conversion. Every other member works
	/// only on the arguments it is given.
	/// </summary>
	internal static class Utils
	{ 
		
		/// <summary>
		/// Works through each row from SwingAliasManager.GetAll. For each row it finds every placed
		/// family instance in the row's category and writes the row's L or R text into the instance
		/// parameter named in its Name column. All rows share one transaction named "Handing", so
		/// the changes are committed together at the end.
		/// </summary>
		public static void UpdateHanding(Document doc)
		{
			string handingLeft = "";
			string handingRight = "";
			string handedParameterName = "";
			int numChanged = 0;
			using (Transaction tx = new Transaction(doc))
			{
				tx.Start("Handing");
				foreach (DataRow dr in SwingAliasManager.GetAll().Rows)
				{
					// The component is built from the same row, and only its BuiltInCategory text
					// is used below.
					Business.Component component = new Business.Component(dr);
					handingLeft = Convert.ToString(dr["L"]);
					handingRight = Convert.ToString(dr["R"]);
					handedParameterName = Convert.ToString(dr["Name"]);

					// The category is stored as the enum member's name, for example "OST_Doors",
					// and FindOSTByString maps that name back to the enum by exact text match.
					BuiltInCategory componentType = FindOSTByString(component.BuiltInCategory);
					// Excluding element types and keeping only the FamilyInstance class leaves the
					// placed instances of that category.
					FilteredElementCollector queryElements = new FilteredElementCollector(doc).WhereElementIsNotElementType();
					queryElements.OfCategory(componentType);
					queryElements.OfClass(typeof(FamilyInstance));
					List<FamilyInstance> leftInstances = new List<FamilyInstance>();
					List<FamilyInstance> rightInstances = new List<FamilyInstance>();
					
					foreach (FamilyInstance fi in queryElements)
					{

						// An instance counts as left when exactly one of FacingFlipped and
						// HandFlipped is true. It counts as right when both or neither are true.
						// For example, facing flipped and hand flipped gives right, and facing
						// flipped alone gives left.
						if (fi.FacingFlipped)
						{
							if (fi.HandFlipped)
							{
								rightInstances.Add(fi);
							}
							else
							{
								leftInstances.Add(fi);
							}
						}
						else
						{
							if (fi.HandFlipped)
							{
								leftInstances.Add(fi);
							}
							else
							{
								rightInstances.Add(fi);
							}
						}
					}

					// Any exception from looking up or setting the parameter on one instance is
					// ignored, so that instance keeps its value and the loop moves on to the next.
					foreach (FamilyInstance fi in leftInstances)
					{
						try
						{
							fi.ParametersMap[handedParameterName].Set(handingLeft);
							numChanged++;
						}
						catch { }
					}
					foreach (FamilyInstance fi in rightInstances)
					{
						try
						{
							fi.ParametersMap[handedParameterName].Set(handingRight);
							numChanged++;
						}
						catch { }
					}
				}
				// A failed commit is not reported to the caller. Disposing the still-started
				// transaction at the end of the using block rolls its changes back.
				try
				{
					tx.Commit();
				}
				catch { }
			}
		}

		/// <summary>
		/// Needs exactly one selected element; with none or several it only shows a message. It
		/// builds a text report with instance lines prefixed "I:", type lines "T:", material lines
		/// "M:" and room lines "R:". Each group is sorted by parameter name, and the report opens
		/// in a modeless viewer window.
		/// </summary>
		public static void ViewObjectParameters(UIDocument _uidoc)
		{
			Document doc = _uidoc.Document;
			Selection sel = _uidoc.Selection;
			ICollection<ElementId> selIDs = sel.GetElementIds();

			if (selIDs.Count < 1)
			{
				MessageBox.Show("Please select an object first.", "X-RAY View Object Parameters", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
			}
			else if (selIDs.Count > 1)
			{
				MessageBox.Show("Please select 1 object only.", "X-RAY View Object Parameters", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
			}
			else
			{
				Element elem = doc.GetElement(selIDs.ElementAt(0));
				// The report opens with the element's name and category name, followed by a blank
				// line.
				string parametersString = "Type: " + elem.Name + Environment.NewLine;
				parametersString += "Category: " + elem.Category.Name + Environment.NewLine + Environment.NewLine;
				
				//Collect Main Object Parameters
				List<Parameter> mainObjectParameters = new List<Parameter>();
				foreach (Parameter p in elem.Parameters) mainObjectParameters.Add(p);
				IOrderedEnumerable<Parameter> orderedMainObjectParameters = mainObjectParameters.OrderBy(p => p.Definition.Name);
				// GetParameterInformation is called with an empty string and a Condition whose
				// Value is "repl". Only the first item of its result is written after the
				// parameter name.
				foreach (Parameter p in orderedMainObjectParameters) parametersString += "I: " + p.Definition.Name + ": " + QuaveVex.Revit.XRAY.ScanningEngine.ParameterCollector.GetParameterInformation(p, doc, "", new Business.Condition { Value = "repl" }).Item1 + Environment.NewLine;
				parametersString += Environment.NewLine + Environment.NewLine;

				//Collect Object Type (AKA ElementType) Parameters
				ElementId typeId = elem.GetTypeId();
				// An element without a type has the invalid id, whose IntegerValue is -1. Such an
				// element gets no type, material or room sections, because all three are built
				// inside this branch.
				if (typeId.IntegerValue > 0)
				{
					ElementType elemType = doc.GetElement(typeId) as ElementType;
					List<Parameter> elemTypeParameters = new List<Parameter>();
					foreach (Parameter p in elemType.Parameters) elemTypeParameters.Add(p);
					IOrderedEnumerable<Parameter> orderedElemTypeParameters = elemTypeParameters.OrderBy(p => p.Definition.Name);
					foreach (Parameter p in orderedElemTypeParameters) parametersString += "T: " + p.Definition.Name + ": " + QuaveVex.Revit.XRAY.ScanningEngine.ParameterCollector.GetParameterInformation(p, doc, "", new Business.Condition { Value = "repl" }).Item1 + Environment.NewLine;
					parametersString += Environment.NewLine + Environment.NewLine;

					//Collect Material Objects Parameters
					ICollection<ElementId> materialIds = elem.GetMaterialIds(false);
					foreach (ElementId mid in materialIds)
					{
						Material mat = doc.GetElement(mid) as Material;
						parametersString += "Material: " + mat.Name + Environment.NewLine;
						List<Parameter> matParameters = new List<Parameter>();
						foreach (Parameter p in mat.Parameters) matParameters.Add(p);
						IOrderedEnumerable<Parameter> orderedMatParameters = matParameters.OrderBy(p => p.Definition.Name);
						foreach (Parameter p in orderedMatParameters) parametersString += "M: " + p.Definition.Name + ": " + QuaveVex.Revit.XRAY.ScanningEngine.ParameterCollector.GetParameterInformation(p, doc, "", new Business.Condition { Value = "repl" }).Item1 + Environment.NewLine;
						parametersString += Environment.NewLine;
					}

					//get rooms associated with Element
					Autodesk.Revit.DB.Architecture.Room explicitRoom = RoomSupport.GetAssociatedRoomForElement(ref elem, doc);
					Autodesk.Revit.DB.Architecture.Room unifiedRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, doc);
					Autodesk.Revit.DB.Architecture.Room toRoom = RoomSupport.GetAssociatedToRoomForElement(ref elem, doc);
					Autodesk.Revit.DB.Architecture.Room fromRoom = RoomSupport.GetAssociatedFromRoomForElement(ref elem, doc);


					// Each label comes from roomAvailableKeys for the matching ScanType, so these
					// labels track that list. A room named "Office 101" with number "101" becomes
					// "R: Room Name: Office". A missing room still writes its label with an empty
					// value, so all four room lines always appear.
					if (unifiedRoom != null && unifiedRoom.Name != null) parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.anyRoomName).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(unifiedRoom)) + Environment.NewLine; else parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.anyRoomName).Key + ": " + Environment.NewLine;
					if (explicitRoom != null && explicitRoom.Name != null) parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.explicitRoomName).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(explicitRoom)) + Environment.NewLine; else parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.explicitRoomName).Key + ": " + Environment.NewLine;
					if (toRoom != null && toRoom.Name != null) parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.toRoomName).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(toRoom)) + Environment.NewLine; else parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.toRoomName).Key + ": " + Environment.NewLine;
					if (fromRoom != null && fromRoom.Name != null) parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.fromRoomName).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(fromRoom)) + Environment.NewLine; else parametersString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.fromRoomName).Key + ": " + Environment.NewLine;

					// Abbreviation, number, unique id, area, perimeter and volume are listed only
					// for the unified room.
					if (unifiedRoom != null && unifiedRoom.Name != null)
						parametersString += ListOtherRoomData(unifiedRoom);
				}

				// WindowInteropHelper makes the Revit main window the owner of this WPF window, so
				// the viewer stays tied to Revit. Show is modeless, so the method returns while
				// the window remains open.
				Views.StringViewer sv = new Views.StringViewer("Object Parameters", parametersString, WindowStartupLocation.Manual);
				sv.Width = 650d;
				sv.Height = 800d;
				var helper = new System.Windows.Interop.WindowInteropHelper(sv);
				helper.Owner = _uidoc.Application.MainWindowHandle;
				sv.Show();
			}
		}

		/// <summary>
		/// Builds six "R:" lines. Area, perimeter and volume are rounded to the number of decimals
		/// in the GlobalRoundingValue setting and are not converted from internal units. With a
		/// setting of 2, an area of 123.4567 is shown as 123.46.
		/// </summary>
		private static string ListOtherRoomData(Room room)
		{
			string revealString = "";

			revealString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key + ": " + RoomSupport.GetRoomAbbreviation(room) + Environment.NewLine;
			revealString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomNumber).Key + ": " + room.Number + Environment.NewLine;
			revealString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomUniqueId).Key + ": " + room.UniqueId + Environment.NewLine;
			revealString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomArea).Key + ": " + Math.Round(room.Area, Properties.Settings.Default.GlobalRoundingValue) + Environment.NewLine;
			revealString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomPerimeter).Key + ": " + Math.Round(room.Perimeter, Properties.Settings.Default.GlobalRoundingValue) + Environment.NewLine;
			revealString += "R: " + RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomVolume).Key + ": " + Math.Round(room.Volume, Properties.Settings.Default.GlobalRoundingValue) + Environment.NewLine;

			return revealString;
		}

		/// <summary>
		/// Scans every BuiltInCategory value and compares its name with the input, exactly and
		/// case-sensitively; the first match wins. Null, empty or unknown text returns INVALID.
		/// </summary>
		internal static BuiltInCategory FindOSTByString(string OST)
		{
			BuiltInCategory result = BuiltInCategory.INVALID;
			foreach (BuiltInCategory builtInCategory in Enum.GetValues(typeof(BuiltInCategory)))
			{
				if (builtInCategory.ToString() == OST)
				{
					result = builtInCategory;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Asks the user to pick one element and drafts a type condition from it. PickObject throws
		/// when the pick is cancelled; that exception is caught and nothing else happens. The
		/// condition is saved and the browser refreshed only when the EditCondition dialog returns
		/// true.
		/// </summary>
		public static void ConditionFromElement(Document doc)
		{
			// Wraps the given document in a UIDocument so its Selection can be used for picking.
			UIDocument uidoc = new UIDocument(doc);
			Reference selectedObjectReference = null;
			try
			{
				selectedObjectReference = uidoc.Selection.PickObject(ObjectType.Element);
			}
			catch (Exception) { }
			if (selectedObjectReference != null)
			{
				// collect info of the picked element
				Element selectedObject = doc.GetElement(selectedObjectReference.ElementId);
				
				// first Component whose type matches the category of selectedObject
				DataTable componentsData = ComponentsManager.GetComponents();
				// Starts as an empty Component and is replaced by the first components row whose
				// Components_Type equals the element's category name.
				Business.Component linkedComponent = new Business.Component();
				foreach (DataRow dr in componentsData.Rows)
				{
					if (selectedObject.Category.Name == Convert.ToString(dr["Components_Type"]))
					{
						linkedComponent = new Business.Component(dr);
						break;
					}
				}
				
				// An element named "Basic 200" gives the Name "\"Basic 200\"" and the Value "Type
				// = Basic 200". ConditionsFromModel uses this same Value format when it checks for
				// duplicates.
				Business.Condition newCondition = new Business.Condition
				{
					DescSrc = (int)Business.ConditionalDescriptionParameters.TypeParameter,
					Name = "\"" + selectedObject.Name + "\"",
					Value = "Type = " + selectedObject.Name,
					Component = linkedComponent
				};

				// load selection set onto Condition object
				ElementId typeId = selectedObject.GetTypeId();
				// Each non-paint material of the element is resolved and passed to the dialog as
				// an observable collection.
				ObservableCollection<Material> materials = new ObservableCollection<Material>();
				ICollection<ElementId> materialIds = selectedObject.GetMaterialIds(false);
				foreach (ElementId mid in materialIds)
				{
					Material mat = doc.GetElement(mid) as Material;
					materials.Add(mat);
				}

				// okay, the dialog will take over from here
				Views.EditCondition dialog_EditCondition = new Views.EditCondition(newCondition, selectedObject);
				// The element type, materials and document are set after construction and before
				// ShowDialog, which blocks until the dialog closes.
				dialog_EditCondition.SelElementType = doc.GetElement(typeId) as ElementType;
				dialog_EditCondition.SelElementMaterials = materials;
				dialog_EditCondition.doc = doc;
				var dialogResult = dialog_EditCondition.ShowDialog();
				if (dialogResult == true)
				{
					Business.Condition modifiedCondition = dialog_EditCondition.ModifiedCondition;
					// The id returned by Create is stored on the condition before the browser
					// reloads its contents.
					modifiedCondition.Id = modifiedCondition.Create();
					App.dpConditionBrowser.RefreshAll();
				}
			}
		}
		/// <summary>
		/// Collects every non-type element whose category reports material quantities and offers
		/// one row per distinct element name in CreateBulkConditions. Ticked rows produce type
		/// conditions, material conditions, or both, and material choices go through a second
		/// dialog. A new condition is skipped when any stored condition, or one made earlier in
		/// this run, has the same Value.
		/// </summary>
		public static void ConditionsFromModel(Document doc)
		{
			List<Element> modelObjects = new List<Element>();
			FilteredElementCollector queryElements = new FilteredElementCollector(doc).WhereElementIsNotElementType();
			foreach (Element elem in queryElements)
			{
				if (elem.Category != null && elem.Category.HasMaterialQuantities) modelObjects.Add(elem);
			}

			// Grouping by Name keeps the first element of each name. For example, forty walls of
			// one type become one row, and elements of different categories that share a name also
			// collapse into one row.
			List<Element> modelObjectsType = (from e in modelObjects group e by e.Name into g
													  select g.FirstOrDefault()).ToList();
			Views.CreateBulkConditions dialog = new Views.CreateBulkConditions(modelObjectsType);
			var dialogResult = dialog.ShowDialog();
			if (dialogResult == true)
			{
				// Only rows with at least one of the type or material boxes ticked go on.
				IEnumerable<Business.ElementModel> elems = dialog.Elems.Where(em => em.IsMaterialChecked || em.IsTypeChecked);
				List<Business.ElementModel> materialElems = new List<Business.ElementModel>();
				DataTable componentsData = ComponentsManager.GetComponents();
				List<Business.Condition> conditions = new List<Business.Condition>();
				// Existing conditions are loaded once into a list. New conditions are added to the
				// same list, so the duplicate check also covers conditions created in this run.
				DataTable tmpConditionTable = ConditionsManager.GetConditions();
				foreach (DataRow dataRow in tmpConditionTable.Rows)
				{
					Business.Condition tmpCondition = new Business.Condition(dataRow);
					conditions.Add(tmpCondition);
				}
				foreach (Business.ElementModel eModel in elems)
				{
					Business.Component linkedComponent = new Business.Component();
					foreach (DataRow dr in componentsData.Rows)
					{
						// Uses the same first-match rule as ConditionFromElement; with no matching
						// row the component stays empty.
						if (eModel.Elem.Category.Name == Convert.ToString(dr["Components_Type"]))
						{
							linkedComponent = new Business.Component(dr);
							break;
						}
					}
					if (eModel.IsTypeChecked)
					{
						if (eModel.UseItemDescription == (int)Business.ConditionalDescriptionParameters.TypeParameter) eModel.Description = ""; //forced clear description if its bound to type name

						// A condition becomes active only when KeyMeasureID, Quantity and Unit are
						// all non-blank and the description is either non-blank or comes from the
						// type parameter. For example, a blank description with source
						// TypeParameter gives 1, and the same row with any other source gives 0.
						int isConditionActive = 0;//set as unchecked by default
						if (!string.IsNullOrWhiteSpace(eModel.KeyMeasureID) && !string.IsNullOrWhiteSpace(eModel.Quantity) && !string.IsNullOrWhiteSpace(eModel.Unit))
						{// if the item has an essential parameter missing, it must be set as inactive. 
							if (!string.IsNullOrWhiteSpace(eModel.Description) || eModel.UseItemDescription == (int)Business.ConditionalDescriptionParameters.TypeParameter)
							{//description can ONLY be empty if the description source is from family type, [value = 1]
								isConditionActive = 1;
							}
						}

						Business.Condition cnd = new Business.Condition
						{
							Active = isConditionActive,
							DescSrc = eModel.UseItemDescription,
							Desc = eModel.Description,
							Name = eModel.KeyMeasureID,
							Value = "Type = " + eModel.Elem.Name,
							Component = linkedComponent,
							Quantity = eModel.Quantity,
							Unit = eModel.Unit,
							ParameterValue = eModel.LevelParam,
							ParameterName = "LEVEL"
					};

						// Duplicates are found by Value alone. If "Type = Basic 200" already
						// exists, no new condition is made, even if the new one has a different
						// Name or Quantity.
						IEnumerable<Business.Condition> foundConditions = conditions.Where(condition => condition.Value == cnd.Value);
						if (foundConditions.Count() == 0)
						{
							cnd.Id = cnd.Create();
							conditions.Add(cnd);
						}
					}
					if (eModel.IsMaterialChecked)
					{
						// Every non-paint material of the ticked element becomes a candidate that
						// carries this element's component. The same material can appear several
						// times at this stage.
						ICollection<ElementId> materialIds = eModel.Elem.GetMaterialIds(false);
						foreach (ElementId mid in materialIds)
						{
							Element mat = doc.GetElement(mid);
							Business.ElementModel modelItem = new Business.ElementModel
							{
								Elem = mat,
								Component = linkedComponent
							};
							materialElems.Add(modelItem);
						}
					}
				}

				if (materialElems.Count > 0)
				{
					// One candidate per material name is kept: the first one, which carries the
					// component of the first element that used that material.
					List<Business.ElementModel> materialModelObjectsType = (from e in materialElems group e by e.Elem.Name into g
															  select g.FirstOrDefault()).ToList();
					Views.BulkConditionMaterials dlg = new Views.BulkConditionMaterials(materialModelObjectsType);
					dialogResult = dlg.ShowDialog();
					if (dialogResult == true)
					{
						// Only materials ticked in the second dialog produce conditions.
						IEnumerable<Business.ElementModel> matelements = dlg.Elems.Where(em => em.IsMaterialChecked);
						foreach (Business.ElementModel emModel in matelements)
						{
							if (emModel.UseItemDescription == (int)Business.ConditionalDescriptionParameters.TypeParameter) emModel.Description = ""; //forced clear description if its bound to type name
							int isConditionActive = 0;//set as unchecked by default
							if (!string.IsNullOrWhiteSpace(emModel.KeyMeasureID) && !string.IsNullOrWhiteSpace(emModel.Quantity) && !string.IsNullOrWhiteSpace(emModel.Unit))
							{   // if the item has an essential parameter missing, it must be set as inactive. 
								if (!string.IsNullOrWhiteSpace(emModel.Description) || emModel.UseItemDescription == (int)Business.ConditionalDescriptionParameters.TypeParameter)
								{   //description can ONLY be empty if the description source is from family type, [value = 1]
									isConditionActive = 1;
								}
							}

							// The "Material = " prefix keeps material conditions apart from type
							// conditions that share the same name during the duplicate check.
							Business.Condition cnd = new Business.Condition
							{
								Active = isConditionActive,
								DescSrc = emModel.UseItemDescription,
								Desc = emModel.Description,
								Name = emModel.KeyMeasureID,
								Value = "Material = " + emModel.Elem.Name,
								Component = emModel.Component,
								Quantity = emModel.Quantity,
								Unit = emModel.Unit,
								ParameterValue = emModel.LevelParam,
								ParameterName = "LEVEL"
						};

							IEnumerable<Business.Condition> foundConditions = conditions.Where(condition => condition.Value == cnd.Value);
							if (foundConditions.Count() == 0)
							{
								cnd.Id = cnd.Create();
								conditions.Add(cnd);
							}
						}
					}
				}
				// The refresh runs whenever the first dialog was confirmed, even if the material
				// dialog was cancelled or nothing new was created.
				App.dpConditionBrowser.RefreshAll();
			}
		}
		/// <summary>
		/// Returns the picked element. It returns null when the pick is cancelled, because
		/// PickObject throws on cancel and that exception is caught here.
		/// </summary>
		public static Element SelectElementFromModel(Document doc)
		{
			UIDocument uidoc = new UIDocument(doc);
			Reference selectedObjectReference = null;
			try
			{
				selectedObjectReference = uidoc.Selection.PickObject(ObjectType.Element);
			}
			catch (Exception) { }
			if (selectedObjectReference != null)
			{
				Element selectedObject = doc.GetElement(selectedObjectReference.ElementId);
				return selectedObject;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Settings.Default.Save writes the user settings straight away, so the new OptionsSupport
		/// value lasts beyond the session.
		/// </summary>
		internal class Settings
		{
			// Function that Overwrites application settings & saves them

			internal static void OverwriteOptionSupportSetting(string value)
			{
				Properties.Settings.Default.OptionsSupport = value;
				Properties.Settings.Default.Save();
			}
		}

		internal class WindowsForms
		{			
			/// <summary>
			/// Restores a minimised form to normal size and focuses it. It returns false for null
			/// or for a form that can no longer take focus.
			/// </summary>
			internal static bool RestoreFormFocus(Forms.Form form)
			{
				if (form != null && form.CanFocus) // Returns false if the form has closed even if it is being disposed of
				{
					form.WindowState = Forms.FormWindowState.Normal;
					form.Focus();
					return true;
				}
				else return false;
			}

			/// <summary>
			/// All columns except the last size to their cell contents, and the last one fills the
			/// remaining width. A grid with no columns is left unchanged.
			/// </summary>
			internal static void AutoSizeColumns(ref Forms.DataGridView dgv)
			{ //This function can be applied to anything with DataGridView columns
				for (int i = 0; i < dgv.Columns.Count; i++)
				{
					if (i == dgv.Columns.Count - 1)
						dgv.Columns[i].AutoSizeMode = Forms.DataGridViewAutoSizeColumnMode.Fill;
					else
						dgv.Columns[i].AutoSizeMode = Forms.DataGridViewAutoSizeColumnMode.AllCells;
				}
			}
			/// <summary>
			/// Null gives 0. A DataRowView gives its first column as an int. Anything else goes to
			/// Convert.ToInt32, so "42" gives 42 and "abc" throws FormatException. The type check
			/// is exact, so a subclass of DataRowView takes the last branch.
			/// </summary>
			public static int GetIdFromDataRowItem(object arg)
			{
				if (arg == null)
					return 0;
				else if (arg.GetType() == typeof(DataRowView)) //DataRowView
				{
					DataRowView typeCastCopy = (DataRowView)arg;
					return Convert.ToInt32(typeCastCopy[0]);
				}
				else
				{
					return Convert.ToInt32(arg);//can accept a string number or an int
				}
			}
		}

		/// <summary>
		/// Gross area means a host's area with its inserts removed and the gaps they leave counted
		/// as filled.
		/// </summary>
		internal static class GrossAreaSupport
		{
			/// <summary>
			/// Thrown by CalculateGrossArea when the host id does not resolve to a HostObject, for
			/// example a family instance.
			/// </summary>
			public class NonHostObjectException : Exception
			{
				public NonHostObjectException(string message)
					: base(message) { }
			}

			/// <summary>
			/// Returns the area as text together with a mode. When the host has inserts, they are
			/// deleted in a temporary transaction, the document is regenerated, the area is read,
			/// and everything is rolled back. With no inserts, the area is read directly.
			/// </summary>
			internal static (string, QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult) CalculateGrossArea(Document doc, Parameter para, ElementId materialId, ElementId hostId, Business.Condition cond)
			{
				var mode = QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.unspecified;
				Element hostObject = doc.GetElement(hostId);
				if (typeof(HostObject).IsAssignableFrom(hostObject.GetType()))//limit to host objects only
				{
					// With all four flags true, FindInserts also reports rectangular openings,
					// shadows, embedded walls and shared embedded inserts.
					var inserts = ((HostObject)hostObject).FindInserts(true, true, true, true);
					if(inserts.Count > 0)
					{
						using (Transaction txx = new Transaction(doc, "GROSSCALC_TEMP"))
						{
							// Failure options are applied before Start. FailureHandler deletes the
							// warnings that the deletions raise, and SetClearAfterRollback(true)
							// discards failures left over once the transaction is rolled back.
							var failureHandlingOptions = txx.GetFailureHandlingOptions();
							var failureHandler = new QuaveVex.Revit.XRAY.Helpers.Utils.FailureHandler();
							failureHandlingOptions.SetFailuresPreprocessor(failureHandler);
							failureHandlingOptions.SetClearAfterRollback(true);
							txx.SetFailureHandlingOptions(failureHandlingOptions);
							txx.Start("GROSSCALC_TEMP");

							try
							{
								// If one insert cannot be deleted, the mode becomes error but the
								// remaining inserts are still deleted.
								foreach (Autodesk.Revit.DB.ElementId anInsert in ((HostObject)hostObject).FindInserts(true, true, true, true))
								{
									try
									{
										doc.Delete(anInsert);
									}
									catch
									{
										mode = QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.error;
									}
								}
								// Regenerate updates the host's geometry and parameters after the
								// deletions; without it the area read next would still reflect the
								// inserts.
								doc.Regenerate();
								double grossArea = 0.0;
								
								// A material id gives that material's area on the element, and the
								// mode becomes material. Without one the parameter's double value
								// is used, and the mode becomes direct. An insert that could not be
								// deleted keeps the error mode.
								if (materialId != null)
								{
									grossArea = para.Element.GetMaterialArea(materialId, false);
									if (mode != QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.error) mode = QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.material;
								}
								else
								{
									grossArea = para.AsDouble();
									if (mode != QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.error) mode = QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.direct;
								}

								// The finally block runs RollBack after this value is built, so
								// the caller receives the gross area while the model is left
								// unchanged. ToString uses the current culture, so 12.5 may be
								// written as "12,5".
								return (grossArea.ToString(), mode);
							}
							catch (Exception)
							{
								// Any exception during deletion or measurement returns "0.0" with
								// the error mode, and the rollback still runs.
								return ("0.0", QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.error);
							}
							finally
							{
								// Every exit path, including the return statements above, undoes
								// the temporary deletions here.
								txx.RollBack();
							}
						}
					}
					else
					{
						// No transaction is opened here. The mode is material when a material id
						// is given and direct otherwise; it is never error on this path.
						double grossArea = 0.0;

						if (materialId != null)
						{
							grossArea = para.Element.GetMaterialArea(materialId, false);
							mode = QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.material;
						}
						else
						{
							grossArea = para.AsDouble();
							mode = QuaveVex.Revit.XRAY.Business.ProductToScanResult.ScanResult.direct;
						}

						return (grossArea.ToString(), mode);
					}
					
				}
				else
				{
				   
					// Callers must catch NonHostObjectException, because no value is returned for
					// non-host elements.
					throw new NonHostObjectException("The item is not a host object (i.e. an object that can host other objects). Examples of a host object would be walls, roofs, and floors etc.");
				}
			}

			/// <summary>
			/// Looks up the condition's id by name and loads its scanning options. It returns true
			/// when any option name equals "report gross area" ignoring case, so "Report Gross
			/// Area" counts. A DBNull name turns into empty text and is skipped, and a condition
			/// with no options gives false.
			/// </summary>
			internal static bool ShouldReturnGrossArea(string conditionName)
			{
				bool reportGrossArea = false;
				DataRowCollection theRows = ScanningOptionsManager.GetAllScanningOptionsForCondition(ConditionsManager.GetConditionId(conditionName)).Rows;
				if (theRows.Count > 0)//if any options exist
				{//if the option requires gross area, reportGrossArea == true
					foreach (DataRow dr in theRows)
					{
						if (dr != null && dr["ScanningOptions_Name"] != null && !string.IsNullOrEmpty(dr["ScanningOptions_Name"].ToString()))
						{
							if (dr["ScanningOptions_Name"].ToString().ToLower() == "report gross area")
							{
								reportGrossArea = true;
								break;
							}
						}
					}
				}
				return reportGrossArea;
			}
		}

	   

		/// <summary>
		/// Used as the failures preprocessor for the temporary gross-area transaction.
		/// </summary>
		public class FailureHandler : IFailuresPreprocessor
		{
			#region FIELDS
			/// <summary>
			/// Both properties hold the text from the last failure message read, and both stay
			/// empty until PreprocessFailures runs.
			/// </summary>
			public string ErrorMessage { get; set; }
			public string ErrorSeverity { get; set; }
			#endregion

			#region Constructors
			public FailureHandler()
			{
				ErrorMessage = "";
				ErrorSeverity = "";
			}
			#endregion

			#region METHODS
			/// <summary>
			/// Reads each failure message in turn and records its description and severity.
			/// Warnings are deleted and the loop continues. The first message that is not a warning
			/// makes the method return ProceedWithCommit at once, leaving any later messages
			/// unread. If every message is a warning, the result is Continue.
			/// </summary>
			public FailureProcessingResult PreprocessFailures(
			  FailuresAccessor failuresAccessor)
			{
				System.Collections.Generic.IList<FailureMessageAccessor> fmas = failuresAccessor.GetFailureMessages();

				foreach (FailureMessageAccessor fma in fmas)
				{
					FailureDefinitionId id = fma.GetFailureDefinitionId();
					try
					{
						// A failure to read the description is recorded as "Unknown Error" rather
						// than stopping the loop.
						ErrorMessage = fma.GetDescriptionText();
					}
					catch
					{
						ErrorMessage = "Unknown Error";
					}
					try
					{
						FailureSeverity severity = fma.GetSeverity();
						ErrorSeverity = severity.ToString();
						if (severity == FailureSeverity.Warning)
						{
							// Any exception while reading the severity or deleting the warning is
							// swallowed, and the loop moves on to the next message.
							failuresAccessor.DeleteWarning(fma);
						}
						else
						{
							return FailureProcessingResult.ProceedWithCommit;
						}
					}
					catch
					{
					}
				}
				return FailureProcessingResult.Continue;
			}
			#endregion
		}

		internal static class RoomSupport
		{
			/// <summary>
			/// Names the room properties that a scan can report. The display text for each one is
			/// in roomAvailableKeys, which lists them in a different order.
			/// </summary>
			public enum ScanType
			{
				explicitRoomName,
				roomNumber,
				toRoomName,
				fromRoomName,
				roomVolume,
				roomPerimeter,
				roomArea,
				roomUniqueId,
				roomAbbreviation,
				anyRoomName
			}
			//do not include a "none" key, so that a proper choice is always enabled
			public static List<KeyValuePair<string, ScanType>> roomAvailableKeys = new List<KeyValuePair<string, ScanType>>
			{
				new KeyValuePair<string, ScanType>("Room Number", ScanType.roomNumber),
				new KeyValuePair<string, ScanType>("Room Name", ScanType.anyRoomName),
				new KeyValuePair<string, ScanType>("To Room Name", ScanType.toRoomName),
				new KeyValuePair<string, ScanType>("From Room Name", ScanType.fromRoomName),
				new KeyValuePair<string, ScanType>("Explicit Room Name", ScanType.explicitRoomName),
				new KeyValuePair<string, ScanType>("Room Volume", ScanType.roomVolume),
				new KeyValuePair<string, ScanType>("Room Perimeter", ScanType.roomPerimeter),
				new KeyValuePair<string, ScanType>("Room Area", ScanType.roomArea),
				new KeyValuePair<string, ScanType>("Room UniqueId", ScanType.roomUniqueId),
				new KeyValuePair<string, ScanType>("Room Abbreviation", ScanType.roomAbbreviation)
			};

			public class Experimental
			{
				/// <summary>
				/// Copies the set into a List, which, unlike ParameterSet, supports indexing and
				/// List methods.
				/// </summary>
				private static List<Parameter> CopyParamsIntoModifiableList(ParameterSet arg)
				{
					List<Parameter> parameters = new List<Parameter>();
					foreach (Parameter p in arg) parameters.Add(p);
					return parameters;
				}

				/// <summary>
				/// Binds the "RoomName" shared parameter to the document, sets up the shared
				/// parameter file, gets or creates the definition, and writes the associated room's
				/// name into the element's RoomName parameter. Any exception, for example no shared
				/// parameter file, no RoomName definition yet, or no room, returns null.
				/// </summary>
				private static Parameter ScanRoomDataAndReturnAsParameter(Element elem, Document doc)
				{
					try
					{
						ParameterCreation.RawCreateProjectParameterFromExistingSharedParameter(doc.Application, "RoomName", new CategorySet(), BuiltInParameterGroup.INVALID, true);
						bool isSetUp = ParameterCreation.setupSharedParameters(doc);
						Definition definition = ParameterCreation.RawCreateSharedParameter(doc.Application, "RoomName", "Group", SpecTypeId.String.Text, true);
						Room room = GetAssociatedRoomForElement(ref elem, doc);
						Parameter roomNameParameter = elem.GetParameters("RoomName").First();
						roomNameParameter.SetValueString(room.Name);
						return roomNameParameter;
					}
					catch
					{
						return null;
					}
				}
			}

			/// <summary>
			/// Returns the first two characters, so "Office" gives "Of". A name shorter than two
			/// characters, or null, makes Substring throw, and "" is returned instead.
			/// </summary>
			internal static string GetAbbreviationOld(string name)
			{
				try
				{
					return name.Substring(0, 2);
				}
				catch
				{
					return "";
				}
			}
			/// <summary>
			/// Returns the value of the first parameter named exactly "Room Abbreviation". It
			/// returns "" when the room has no such parameter.
			/// </summary>
			internal static string GetRoomAbbreviation(Room room)
			{
				foreach (Parameter p in ((Element)room).Parameters)
				{
					if (p != null && p.Definition != null && p.Definition.Name != null)
					{
						if (p.Definition.Name == "Room Abbreviation")
							return p.AsString();
					}
				}
				return "";
			}
			/// <summary>
			/// Resolves the id and then applies the same priority as the Element overload: Room,
			/// then FromRoom, then ToRoom, each taken only if its name is non-empty. A door with no
			/// Room whose FromRoom is "Hall" and ToRoom is "Office" gives Hall.
			/// </summary>
			internal static Room GetUnifiedRoomForElement(ref ElementId elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = doc.GetElement(elem) as FamilyInstance;
					if (famInst != null)
					{
						Room possible_room = famInst.Room;
						Room possible_from_room = famInst.FromRoom;
						Room possible_to_room = famInst.ToRoom;
						if (possible_room != null && !String.IsNullOrEmpty(((Element)possible_room).Name))
							return possible_room;
						if (possible_from_room != null && !String.IsNullOrEmpty(((Element)possible_from_room).Name))
							return possible_from_room;
						if (possible_to_room != null && !String.IsNullOrEmpty(((Element)possible_to_room).Name))
							return possible_to_room;

						return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// The ref parameter is only read, never reassigned. A non-FamilyInstance or any
			/// exception gives null.
			/// </summary>
			internal static Room GetUnifiedRoomForElement(ref Element elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = elem as FamilyInstance;
					if (famInst != null)
					{
						Room possible_room = famInst.Room;
						Room possible_from_room = famInst.FromRoom;
						Room possible_to_room = famInst.ToRoom;
						if (possible_room != null && !String.IsNullOrEmpty(((Element)possible_room).Name))
							return possible_room;
						if (possible_from_room != null && !String.IsNullOrEmpty(((Element)possible_from_room).Name))
							return possible_from_room;
						if (possible_to_room != null && !String.IsNullOrEmpty(((Element)possible_to_room).Name))
							return possible_to_room;

						return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Unlike the unified lookup, a room with an empty name is still returned here.
			/// </summary>
			internal static Room GetAssociatedRoomForElement(ref ElementId elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = doc.GetElement(elem) as FamilyInstance;
					if (famInst != null)
					{
						Room possible_room = famInst.Room;
						if (possible_room != null)
							return possible_room;
						else
							return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Same lookup as the ElementId overload, starting from an element that has already
			/// been resolved.
			/// </summary>
			internal static Room GetAssociatedRoomForElement(ref Element elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = elem as FamilyInstance;
					if (famInst != null)
					{
						Room possible_room = famInst.Room;
						if (possible_room != null)
							return possible_room;
						else
							return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Returns only the instance's ToRoom, so it gives null for instances that are not
			/// doors or windows or that have no to-side room.
			/// </summary>
			internal static Room GetAssociatedToRoomForElement(ref ElementId elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = doc.GetElement(elem) as FamilyInstance;
					if (famInst != null)
					{
						Room possible_to_room = famInst.ToRoom;
						if (possible_to_room != null)
							return possible_to_room;
						else
							return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Element-based counterpart of the ToRoom lookup above.
			/// </summary>
			internal static Room GetAssociatedToRoomForElement(ref Element elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = elem as FamilyInstance;
					if (famInst != null)
					{
						Room possible_to_room = famInst.ToRoom;
						if (possible_to_room != null)
							return possible_to_room;
						else
							return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Returns only the instance's FromRoom; null when it is missing, when the element is
			/// not a FamilyInstance, or on any exception.
			/// </summary>
			internal static Room GetAssociatedFromRoomForElement(ref ElementId elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = doc.GetElement(elem) as FamilyInstance;
					if (famInst != null)
					{
						Room possible_from_room = famInst.FromRoom;
						if (possible_from_room != null)
							return possible_from_room;
						else
							return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Element-based counterpart of the FromRoom lookup above.
			/// </summary>
			internal static Room GetAssociatedFromRoomForElement(ref Element elem, Document doc)
			{
				try
				{
					FamilyInstance famInst = elem as FamilyInstance;
					if (famInst != null)
					{
						Room possible_from_room = famInst.FromRoom;
						if (possible_from_room != null)
							return possible_from_room;
						else
							return null;
					}
					else
						return null;
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Collects by SpatialElement because the Revit collector cannot filter on the Room
			/// class directly. Areas and spaces are dropped by the Room cast, and each room adds
			/// one entry to the list.
			/// </summary>
			public static List<string> enumerateRoomsData(Document doc)
			{
				List<string> roomInformation = new List<string>();
				FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(SpatialElement));
				foreach (Element e in collector)
				{
					SpatialElement s_element = (SpatialElement)e;
					Room specific_room_element;
					if ((specific_room_element = s_element as Room) != null)
					{
						roomInformation.Add(ListRoomData(ref specific_room_element));
					}
				}
				return roomInformation;
			}
			/// <summary>
			/// Reads the number, area, location, bounding box and boundary segments, but only the
			/// name goes into the result, for example "named 'Office 101'". An unplaced room has no
			/// LocationPoint, so its point falls back to XYZ.Zero.
			/// </summary>
			public static string ListRoomData(ref Room room)
			{
				SpatialElementBoundaryOptions theOptions = new SpatialElementBoundaryOptions();
				string number = room.Number;
				string name = room.Name;
				double area = room.Area;
				Location loc = room.Location;
				LocationPoint locPt = loc as LocationPoint;
				XYZ pt = (null == locPt)
				  ? XYZ.Zero
				  : locPt.Point;

				BoundingBoxXYZ bb = room.get_BoundingBox(null);
				IList<IList<BoundarySegment>> segments
				  = room.GetBoundarySegments(theOptions);

				int nSegments = segments.Count;
				int nEdges = 0 < nSegments
				  ? segments[0].Count
				  : 0;
				return string.Format("named '{0}'", name);
			}
			/// <summary>
			/// Removes every occurrence of the number, not just a trailing one, then trims only the
			/// ends. Name "Room 10 A10" with number "10" gives "Room  A". An empty room number
			/// makes Replace throw ArgumentException.
			/// </summary>
			public static string stripNumberFromName(Room room)
			{
				string roomName = room.Name;
				string roomNumber = room.Number;
				return roomName.Replace(roomNumber, "").Trim();
			}
			/// <summary>
			/// Only Environment.NewLine ("\r\n" on Windows) becomes "(newline)"; a bare "\n" stays
			/// as it is. Null or empty input is returned unchanged.
			/// </summary>
			public static string revealNewlinesFriendly(string roomName)
			{
				if (!String.IsNullOrEmpty(roomName))
				{
					if (roomName.Contains(Environment.NewLine))
						return roomName.Replace(Environment.NewLine, "(newline)");
					else
						return roomName;
				}
				else
					return roomName;
			}
		}

		internal static class Calculations
		{
			/// <summary>
			/// Samples the tessellated curve, starting with its start point and then adding a point
			/// each time at least 5 internal units of chord length have built up since the last
			/// kept point. A 12-unit straight line tessellated to its two ends gives start and end.
			/// The end is kept only if the last stretch reaches 5.
			/// </summary>
			internal static List<XYZ> CalculateTesselation(LocationCurve locCurve)
			{
				IList<XYZ> tesselation = locCurve.Curve.Tessellate();
				// The capacity of 1 is only a starting size, and the list grows as points are
				// added.
				List<XYZ> point_collection = new List<XYZ>(1);
				double insertpointdistance = 5;
				double currentlengthsum = 0;
				XYZ point_p = locCurve.Curve.GetEndPoint(0);
				foreach (XYZ point_q in tesselation)
				{
					// The first pass adds the curve start and does not advance point_p, so
					// distances are measured from the start point.
					if (point_collection.Count == 0)
					{
						point_collection.Add(point_p);
						currentlengthsum = 0;
					}
					else
					{
						currentlengthsum += point_p.DistanceTo(point_q);
						if (currentlengthsum >= insertpointdistance)
						{
							point_collection.Add(point_q);
							currentlengthsum = 0;
						}
						point_p = point_q;
					}
				}
				return point_collection;
			}

		}

		/// <summary>
		/// Each overload runs the delegate and stores either its return value or the thrown
		/// exception in an EvalResult, so callers check ex instead of catching.
		/// </summary>
		internal class Evaluate
		{			
			/// <summary>
			/// With nonNullable true, a failure also stores default(T), for example 0 for int; with
			/// false, this method leaves result unset.
			/// </summary>
			internal EvalResult Function<T>(bool nonNullable, Func<T> func)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func();
				}
				catch (Exception exception)
				{
					result.ex = exception;
					if (nonNullable) result.result = default(T);
				}
				return result;
			}
			/// <summary>
			/// This overload and the ones below pass one to seven arguments of type T to a function
			/// returning T. On an exception they record it in ex and leave result unset.
			/// </summary>
			internal EvalResult Function<T>(Func<T, T> func, T arg)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func(arg);
				}
				catch (Exception exception)
				{
					result.ex = exception;
				}
				return result;
			}
			internal EvalResult Function<T>(Func<T, T, T> func, T arg1, T arg2)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func(arg1, arg2);
				}
				catch (Exception exception)
				{
					result.ex = exception;
				}
				return result;
			}
			internal EvalResult Function<T>(Func<T, T, T, T> func, T arg1, T arg2, T arg3)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func(arg1, arg2, arg3);
				}
				catch (Exception exception)
				{
					result.ex = exception;
				}
				return result;
			}
			internal EvalResult Function<T>(Func<T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func(arg1, arg2, arg3, arg4);
				}
				catch (Exception exception)
				{
					result.ex = exception;
				}
				return result;
			}
			internal EvalResult Function<T>(Func<T, T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4, T arg5)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func(arg1, arg2, arg3, arg4, arg5);
				}
				catch (Exception exception)
				{
					result.ex = exception;
				}
				return result;
			}
			internal EvalResult Function<T>(Func<T, T, T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4, T arg5, T arg6)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func(arg1, arg2, arg3, arg4, arg5, arg6);
				}
				catch (Exception exception)
				{
					result.ex = exception;
				}
				return result;
			}
			internal EvalResult Function<T>(Func<T, T, T, T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4, T arg5, T arg6, T arg7)
			{
				EvalResult result = new EvalResult();
				try
				{
					result.result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7);
				}
				catch (Exception exception)
				{
					result.ex = exception;
				}
				return result;
			}
		}

		internal class XDebug
		{
			/// <summary>
			/// Writes each group's name followed by the names of its elements to a fixed text file,
			/// replacing the file's contents each time.
			/// </summary>
			public static void DEBUG_writeElemsInGroups(Document doc, List<Business.ElemsInGroup> elemsInGroups)
			{
				string debugstring = "";
				foreach (var group in elemsInGroups)
				{
					debugstring += "GROUP: " + group.groupName + Environment.NewLine;
					foreach (Autodesk.Revit.DB.ElementId eid in group.elementIdsInGroup)
					{
						debugstring += "ELEMENT: " + doc.GetElement(eid).Name + Environment.NewLine;
					}
					debugstring += Environment.NewLine + Environment.NewLine + Environment.NewLine;
				}
				File.WriteAllText(@"C:\Temp\groups.txt", debugstring);
			}
			/// <summary>
			/// Returns every BuiltInCategory value sorted by its enum name as text, not by numeric
			/// value.
			/// </summary>
			private IOrderedEnumerable<BuiltInCategory> AllOST_Categories()
			{
				List<BuiltInCategory> BICs = new List<BuiltInCategory>();
				foreach (BuiltInCategory item in Enum.GetValues(typeof(BuiltInCategory)))
					BICs.Add(item);

				IOrderedEnumerable<BuiltInCategory> BICAlphabetized = BICs.OrderBy(item =>
				{
					BuiltInCategory ost = item;
					return ost.ToString();
				});
				return BICAlphabetized;
			}
			/// <summary>
			/// Appends "&lt;timestamp&gt;  ---  &lt;message&gt;" to log.txt in the folder of the
			/// executing assembly. It returns false on any failure instead of throwing.
			/// </summary>
			internal static bool writeToLog(string message)
			{
				try
				{
					// The folder is the assembly path cut at its last backslash.
					string dllpath_noDLL = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
					File.AppendAllText(dllpath_noDLL + "\\log.txt", DateTime.Now.ToString() + "  ---  " + message + Environment.NewLine);
					return true;
				}
				catch
				{
					return false;
				}
			}
			/// <summary>
			/// Writes to debugger.txt in the same way, but only when debugMode is true. When
			/// debugging is off it returns true, since nothing was attempted.
			/// </summary>
			internal static bool writeToDebug(bool debugMode, string message)
			{
				if (debugMode)
				{
					try
					{
						string dllpath_noDLL = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
						File.AppendAllText(dllpath_noDLL + "\\debugger.txt", DateTime.Now.ToString() + "  ---  " + message + Environment.NewLine);
						return true;
					}
					catch
					{
						return false;
					}
				}
				else { return true; }
			}
		}

		internal class Formatting
		{
			/// <summary>
			/// Escapes the five XML special characters, so "A&amp;B &lt;C&gt;" becomes "A&amp;amp;B
			/// &amp;lt;C&amp;gt;". Null input throws NullReferenceException.
			/// </summary>
			internal static string CleanTextForXML(string str)
			{
				// The ampersand must be replaced first. Otherwise the entities added below would
				// be encoded twice, for example "<" would become "&amp;lt;".
				str = str.Replace("&", "&amp;");
				str = str.Replace("<", "&lt;");
				str = str.Replace(">", "&gt;");
				str = str.Replace("'", "&apos;");
				str = str.Replace("\"", "&quot;");
				return str;
			}
			internal static string[] regexTheString(string theLookUpValue)
			{
				// The lazy pattern takes the text between each pair of single quotes, in order. "a
				// 'x' b 'y z'" gives ["x", "y z"]. Matches do not overlap, so "'a'b'c'" gives
				// ["a", "c"], and a final unpaired quote is ignored.
				MatchCollection match = Regex.Matches(theLookUpValue, @"'(.*?)'");
				string[] output = new string[match.Count];
				for (int i = 0; i < output.Length; i++)
				{
					output[i] = match[i].Groups[1].Value;
				}
				return output;
			}
			private static bool outputXValue(string xVal)
			{
				// The message box runs on a separate long-running task, so the caller is not
				// blocked. The method always returns true, and null shows nothing.
				if (xVal != null) Task.Factory.StartNew(() => MessageBox.Show(xVal), TaskCreationOptions.LongRunning);
				return true;
			}
			/// <summary>
			/// Replaces illegal file name characters with empty strings. 
			/// </summary>
			/// <param name="text">String with illegal characters to replace.</param>
			/// <returns>The string with all illegal characters removed.</returns>
			internal static string RemoveIllegalCharacters(string text)
			{
				// Removes twelve characters: : / ? # [ ] @ . \ & ' and *. For example, "A/B: v1.2"
				// becomes "AB v12". Characters outside that list, such as spaces, are kept.
				if (string.IsNullOrEmpty(text))
				{
					return text;
				}
				else
				{
					text = text.Replace(":", string.Empty);
					text = text.Replace("/", string.Empty);
					text = text.Replace("?", string.Empty);
					text = text.Replace("#", string.Empty);
					text = text.Replace("[", string.Empty);
					text = text.Replace("]", string.Empty);
					text = text.Replace("@", string.Empty);
					text = text.Replace(".", string.Empty);
					text = text.Replace(@"\", string.Empty);
					text = text.Replace("&", string.Empty);
					text = text.Replace("'", string.Empty);
					text = text.Replace("*", string.Empty);
					return text;
				}
			}
			/// <summary>
			/// Makes a null-handling copy of CStr<see cref="Convert.ToString(object)"/> 
			/// </summary>
			internal static string myCStr(object value)
			{
				// DBNull gives "". Anything else is converted and trimmed, so " 12 " gives "12".
				// Null also gives "", because Convert.ToString returns an empty string for a null
				// object.
				if (Convert.IsDBNull(value))
				{
					return "";
				}
				else
				{
					return Convert.ToString(value).Trim();
				}
			}
			/// <summary>
			/// Makes a null-handling copy of CDec<see cref="Convert.ToDecimal(object)"/> 
			/// </summary>
			internal static decimal myCDec(object value)
			{
				// DBNull, null, or a value whose text is empty gives 0. Whitespace such as " " is
				// not empty, so Convert.ToDecimal is called on it and throws FormatException.
				// Parsing follows the current culture.
				if (Convert.IsDBNull(value))
				{
					return decimal.Zero;
				}
				else
				{

					if (String.IsNullOrEmpty(Convert.ToString(value)))
					{
						return decimal.Zero;
					}
					else
					{
						return Convert.ToDecimal(value);
					}
				}
			}
			/// <summary>
			/// Makes a null-handling copy of CDouble<see cref="Convert.ToDouble(object)"/> 
			/// </summary>
			internal static double myCDoub(object value)
			{
				// Same rules as myCDec, but the result is a double.
				if (Convert.IsDBNull(value))
				{
					return Convert.ToDouble(0);
				}
				else
				{
					if (String.IsNullOrEmpty(Convert.ToString(value)))
					{
						return Convert.ToDouble(0);
					}
					else
					{
						return Convert.ToDouble(value);
					}
				}
			}
			/// <summary>
			/// Makes a null-handling copy of CInt<see cref="Convert.ToInt32(object)"/> 
			/// </summary>
			internal static int myCInt(object value)
			{
				// A string such as "3.5" makes Convert.ToInt32 throw FormatException. A double is
				// rounded to the nearest even value, so 2.5 gives 2 and 3.5 gives 4.
				if (Convert.IsDBNull(value))
				{
					return 0;
				}
				else
				{
					if (String.IsNullOrEmpty(Convert.ToString(value)))
					{
						return 0;
					}
					else
					{
						return Convert.ToInt32(value);
					}
				}
			}
			/// <summary>
			/// Makes a null-handling copy of DateTime <see cref="Convert.ToDateTime(object)"/> 
			/// </summary>
			internal static System.DateTime myCDateTime(object value)
			{
				// DBNull gives DateTime.MinValue, which is what new DateTime() produces. Other
				// values follow Convert.ToDateTime with the current culture.
				if (Convert.IsDBNull(value))
				{
					return new DateTime();
				}
				else
				{
					return Convert.ToDateTime(value);
				}
			}
			/// <summary>
			/// Replaces the single apostrophe with a double apostrophe where it needs it for SQL queries. (E.g. ">case=" + RankConvert.ReplaceApos(somestring) + "<")
			/// </summary>
			internal static string ReplaceApos(object value)
			{
				// Doubles every apostrophe, so "O'Brien" becomes "O''Brien". DBNull, null and
				// empty input all give "".
				if (!Convert.IsDBNull(value) && value != null && value.ToString() != String.Empty)
				{
					
						return value.ToString().Replace("'", "''");
					
				}
				else
				{
					return "";
				}
			}
			/// <summary>
			/// Replaces ALL apostrophe(s) with No apostrophe(s) where it needs it for SQL queries. (E.g. ">case=" + RankConvert.RemoveApo(somestring) + "<")
			/// </summary>
			internal static string RemoveApos(object value)
			{
				// Drops every apostrophe, so "O'Brien" becomes "OBrien". DBNull, null and empty
				// input all give "".
				if (!Convert.IsDBNull(value) && value != null && value.ToString() != String.Empty)
				{
					return value.ToString().Replace("'", "");

				}
				else
				{
					return "";
				}
			}
			/// <summary>
			/// Replaces the single apostrophe with a double apostrophe where it needs it for SQL queries. (E.g. ">case=" + RankConvert.ReplaceApos(somestring) + "<")
			/// </summary>
			internal static string ReplaceApos_2(object value)
			{
				// Behaves the same as ReplaceApos.
				if (!Convert.IsDBNull(value) && value != null && value.ToString() != String.Empty)
				{

					return value.ToString().Replace("'", "''");

				}
				else
				{
					return "";
				}
			}
			/// <summary>
			/// Adds another apostrophe to the beginning of a string that already begins with one.
			/// <para></para>
			/// E.g. before > after: "'Property Owner" > "''Property Owner" for Excel/Access Database Querying purposes.
			/// </summary>
			internal static string checkForFirstApos(object value)
			{
				// Adds one apostrophe only when the text starts with one, and leaves inner
				// apostrophes alone, so "'a'b" becomes "''a'b".
				if (!Convert.IsDBNull(value) && value != null && value.ToString() != String.Empty)
				{
					if (value.ToString().StartsWith("'"))
					{
						return "'" + value.ToString();
					}
					else
					{
						return value.ToString();
					}
				}
				else
				{
					return "";
				}
			}
		}

		internal class Conversion
		{
			private const double _inch = 0.08333333333333333;
			private const double _sixteenth = 0.005208333333333333;

			/// <summary>
			/// <para>Joins the given strings, skipping the number of leading items specified in parameter <paramref name="skipCount"/>,</para>
			/// <para>i.e. converts the result of <strong >regexTheString</strong> into one string with separators.</para>
			/// </summary>
			internal static string convertStringsToString_SkipIterations(string[] items, int skipCount, string newlineSeparator)
			{
				// Every kept item is followed by the separator, including the last one.
				// ["a","b","c"] with skipCount 1 and "\n" gives "b\nc\n". A skipCount at or above
				// the item count gives "".
				string result = "";
				int counter = 0;
				foreach (string item in items)
				{
					if (counter >= skipCount) // skip the first few
					{
						result = result + item + newlineSeparator;
					}
					counter++;
				}
				return result;
			}
			/// <summary>
			/// Obtains the volume of a face.
			/// </summary> 
			internal static double ConvertFaceToVolume(Document doc, Face arg)
			{
				// Returns the volume of the face's material in the whole host element, not a
				// volume measured from the face itself.
				Element host = doc.GetElement(arg.Reference);
				return host.GetMaterialVolume(arg.MaterialElementId);
			}
			/// <summary>
			/// Converts an Area measurement containing units of Sq. Foot to Sq. Meter.
			/// </summary> 
			internal static double sqFootToSquareM(double sqFoot)
			{   //internal units of Revit is feet.
				// Uses Math.Round's default round-half-to-even rule. For example, 100 square feet
				// times 0.092903 is 9.2903, which is returned as 9.29.
				return Math.Round(sqFoot * 0.092903, 2);//2m precision should be very good
			}

			internal static IList<Element> SelElementsSetToIList(UIDocument uiDoc)
			{ //this is a temporary hub for a very stubborn compatibility issue.

				IList<Element> collection = new List<Element>();
				// Copies the elements into a new list that the caller can change freely.
				foreach (Element e in Revit2016_CompatibilityPatches.SelectionToElems(uiDoc))
				{
					collection.Add(e);
				}
				return collection;
			}

			internal static IList<Element> ToIList(IEnumerable<Element> collection)
			{ //this is a temporary hub for a very stubborn compatibility issue.
				// Enumerates the source once, so a lazy collector query runs here rather than
				// later.
				IList<Element> Ilist = new List<Element>();
				foreach (Element item in collection)
				{
					Ilist.Add(item);
				}
				return Ilist;
			}

			/// <summary>
			/// This entropy must stay byte-for-byte the same. Strings protected with other bytes
			/// can't be unprotected, and DecryptString then returns the stored text unchanged.
			/// </summary>
			private static byte[] entropy = Encoding.Unicode.GetBytes("Salt Is Not A Password");

			/// <summary>
			/// Function that converts a list of any type to a Datatable.
			/// </summary>
			internal static DataTable ConvertTo<T>(IList<T> list)
			{
				// Adds one row per item. Each property found by TypeDescriptor fills the column of
				// the same name, and null values become DBNull. Columns come from CreateTable
				// using the same property collection, so every name has a matching column.
				DataTable table = CreateTable<T>();
				Type objType = typeof(T);
				System.ComponentModel.PropertyDescriptorCollection properties =
					System.ComponentModel.TypeDescriptor.GetProperties(objType);

				foreach (T item in list)
				{
					DataRow row = table.NewRow();

					foreach (System.ComponentModel.PropertyDescriptor prop in properties)
					{
						row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
					}

					table.Rows.Add(row);
				}
				return table;
			}

			/// <summary>
			/// Creates an empty Datatable with a column for each property of the type.
			/// </summary>
			internal static DataTable CreateTable<T>()
			{
				Type entityType = typeof(T);
				// The table is named after the type. Nullable property types are unwrapped because
				// a DataColumn cannot have a Nullable<T> type, so an int? property gets an int
				// column.
				DataTable table = new DataTable(entityType.Name);
				System.ComponentModel.PropertyDescriptorCollection properties =
					System.ComponentModel.TypeDescriptor.GetProperties(entityType);

				foreach (System.ComponentModel.PropertyDescriptor prop in properties)
				{
					table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
				}
				return table;
			}

			/// <summary>
			/// Encrypts a SecureString for the current user and returns it as a Base64 string.
			/// </summary>
			internal static string EncryptString(SecureString input)
			{
				// Uses Windows data protection with the entropy bytes and CurrentUser scope. Only
				// the same Windows user account can unprotect the result, which is returned as
				// Base64 text.
				byte[] encryptedData = ProtectedData.Protect(
				   Encoding.Unicode.GetBytes(ToInsecureString(input)),
				   entropy,
				   DataProtectionScope.CurrentUser);
				return Convert.ToBase64String(encryptedData);
			}

			/// <summary>
			/// Decrypts a Base64 string made by <see cref="EncryptString"/> back into a SecureString.
			/// </summary>
			internal static SecureString DecryptString(string encryptedData)
			{
				try
				{
					// Null or empty input gives an empty SecureString. Bad Base64 text also falls
					// through to the catch below.
					if (!String.IsNullOrEmpty(encryptedData))
					{
						byte[] decryptedData = ProtectedData.Unprotect(
						   Convert.FromBase64String(encryptedData),
						   entropy,
						   DataProtectionScope.CurrentUser);
						return ToSecureString(Encoding.Unicode.GetString(decryptedData));
					}
					else return ToSecureString("");
				}
				catch
				{
					// A value that can't be unprotected, such as a password saved as plain text
					// before it was kept protected, is given back as it is rather than an exception.
					return ToSecureString(encryptedData);
				}
			}

			/// <summary>
			/// Takes an ordinary NON-Encrypted insecure string then changes it into a Secure String
			/// </summary>
			internal static SecureString ToSecureString(string input)
			{
				// Builds the secure string one character at a time and marks it read-only, so
				// callers cannot append to it. Null input throws at the foreach.
				SecureString str = new SecureString();
				foreach (char c in input)
				{
					str.AppendChar(c);
				}
				str.MakeReadOnly();
				return str;
			}

			/// <summary>
			/// Takes a Secure password as type SecureString and then converts it into a plain string with insecure access.
			/// </summary>
			internal static string ToInsecureString(SecureString input)
			{
				string returnValue = string.Empty;
				// Copies the secure string into an unmanaged BSTR, reads it back as a managed
				// string, and zeroes and frees the BSTR in finally even if the read fails.
				IntPtr ptr = Marshal.SecureStringToBSTR(input);
				try
				{
					returnValue = Marshal.PtrToStringBSTR(ptr);
				}
				finally
				{
					Marshal.ZeroFreeBSTR(ptr);
				}
				return returnValue;
			}

			/// <summary>
			/// Converts unit of any type in internal units (feet) to Revit Project units (i.e. inches, "display units", "project units")
			/// </summary>
			internal static double AutoConvertValueUnitFromInternalToProjectSetting(double value, ForgeTypeId type, Document doc)
			{
				// Looks up the document's display unit for the given spec and converts from
				// internal units to that unit. One foot with millimetres set for length gives
				// 304.8.
				ForgeTypeId projectUnitType = doc.GetUnits().GetFormatOptions(type).GetUnitTypeId();
				return UnitUtils.ConvertFromInternalUnits(value, projectUnitType);
			}
		}

		internal class ParameterCreation
		{
			private static bool createSharedParameterFile(Document doc, string paramFileDir, string paramFileName)
			{
				// The directory must end with a separator, because the path is formed by plain
				// concatenation.
				string paramFilePath = paramFileDir + paramFileName;
				if (File.Exists(paramFilePath))
				{
					// SharedParametersFilename belongs to the application, so the new file applies
					// to the whole Revit session. A missing file is first created empty, and the
					// method returns true unless it throws.
					doc.Application.SharedParametersFilename = paramFilePath;
					return true;
				}
				else
				{
					if (!Directory.Exists(paramFileDir)) Directory.CreateDirectory(paramFileDir);
					FileStream fs = File.Create(paramFilePath);
					fs.Close();

					doc.Application.SharedParametersFilename = paramFilePath;
					return true;
				}
			}
			public static bool containsDefinition(DefinitionGroup grp, string paramName)
			{
				// Both names are lowered before comparing, so "roomname" matches an existing
				// "RoomName".
				paramName = paramName.ToLower();
				foreach (Definition def in grp.Definitions)
					if (string.Equals(def.Name.ToLower(), paramName)) return true;
				return false;
			}
			/// <summary>
			/// Points the application at a shared parameter file in TEMP, gets or creates the
			/// group, then creates the definition and binds it as an instance parameter to the
			/// single given category. Changing ParameterBindings needs a transaction already open
			/// on doc. Any exception gives false.
			/// </summary>
			public static bool addSharedParameter(
				Document doc,
				BuiltInCategory paramCategory,    // row e.g. BuiltInCategory.OST_DuctTerminal
				string paramName,                   // column e.g. "bend_angle"
				ForgeTypeId paramType,               // column e.g. SpecTypeId.Number
				string definitionGroup = "APIGroup",  // column e.g. "Dimensions"
				bool isParamVisible = true            // e.g. true
				)
			{
				try
				{
					if (!createSharedParameterFile(doc, Environment.GetEnvironmentVariable("TEMP") + @"\", "PARAM_FILE_NAME.txt"))
						return false;

					DefinitionFile sharedParamFile = doc.Application.OpenSharedParameterFile();

					CategorySet categories = doc.Application.Create.NewCategorySet();
					categories.Insert(doc.Settings.Categories.get_Item(paramCategory));
					InstanceBinding instanceBinding = doc.Application.Create.NewInstanceBinding(categories);

					DefinitionGroup defGroup = sharedParamFile.Groups.get_Item(definitionGroup);
					if (defGroup == null)
						defGroup = sharedParamFile.Groups.Create(definitionGroup);

					// When the definition already exists, the method returns true without
					// inserting a binding.
					if (containsDefinition(defGroup, paramName)) return true; //if the group already contains the definition you are trying to add, return boolean=true, so we can gracefully proceed.

					BindingMap bindingMap = doc.ParameterBindings;
					Definition definition = defGroup.Definitions.Create(
						 new ExternalDefinitionCreationOptions(paramName, paramType));
					bindingMap.Insert(definition, instanceBinding);

					return true;
				}
				catch
				{
					return false;
				}
			}
			public static bool setupSharedParameters(Document doc)
			{
				try
				{
					// Binds a "RoomName" text parameter to the model groups category in
					// "APIGroup". An exception is shown in a TaskDialog and gives false.
					return addSharedParameter(doc, BuiltInCategory.OST_IOSModelGroups, "RoomName", SpecTypeId.String.Text, "APIGroup", true);
				}
				catch (Exception exe)
				{
					TaskDialog.Show("", "Error: " + exe.Message);
					return false;
				}
			}

			public static void RawAddFamilyParameterAndSetValue(Dimension dim, FamilyManager famMan, FamilyType ft, string name, BuiltInParameterGroup group, Category type, bool isInstance, Object value)
			{
				// Works in a family document: it adds the parameter, sets its value for type ft
				// when a value is given, and makes it the label of dim when a dimension is given.
				FamilyParameter parm = famMan.AddParameter(name, group, type, isInstance);
				if (value != null) RawSetFamilyParameterValue(famMan, ft, parm, value);
				if (dim != null) dim.FamilyLabel = parm;
			}

			public static void RawSetFamilyParameterValue(FamilyManager fm, FamilyType ft, FamilyParameter fp, Object value)
			{
				// FamilyManager.Set acts on the current type, so the current type is switched to
				// ft and restored in finally.
				FamilyType current = fm.CurrentType;
				fm.CurrentType = ft;

				try
				{

					// Values are converted by storage type. For Double and Integer, a string is
					// parsed with the current culture and other values go through Convert.
					// ElementId accepts an ElementId, a numeric string or a number.
					// StorageType.None sets nothing. Any failure is replaced by an Exception with
					// the message "Invalid Value Input!".
					switch (fp.StorageType)
					{
						case StorageType.None:
							break;
						case StorageType.Double:
							if (value.GetType().Equals(typeof(string)))
							{
								fm.Set(fp, double.Parse(value as string));
							}
							else
							{
								fm.Set(fp, Convert.ToDouble(value));
							}
							break;
						case StorageType.Integer:
							if (value.GetType().Equals(typeof(string)))
							{
								fm.Set(fp, int.Parse(value as string));
							}
							else
							{
								fm.Set(fp, Convert.ToInt32(value));
							}
							break;
						case StorageType.ElementId:
							if (value.GetType().Equals(typeof(ElementId)))
							{
								fm.Set(fp, value as ElementId);
							}
							else if (value.GetType().Equals(typeof(string)))
							{
								fm.Set(fp, new ElementId(int.Parse(value as string)));
							}
							else
							{
								fm.Set(fp, new ElementId(Convert.ToInt32(value)));
							}
							break;
						case StorageType.String:
							fm.Set(fp, value.ToString());
							break;
					}
				}
				catch
				{
					throw new Exception("Invalid Value Input!");
				}
				finally
				{
					fm.CurrentType = current;
				}
			}

			/// <summary>
			/// Converts the Definition Groups from Excel Importing into Lists of Definition Groups 
			/// so they can be accessed properly during the Shared Parameter & Binding call-stack.
			/// </summary>
			public static List<T> RawConvertSetToList<T>(IEnumerable set)
			{
				// Cast<T> throws InvalidCastException if an item is not a T.
				var paramList = set.Cast<T>().Select(p => p).ToList();
				return paramList;
			}

			public static Definition RawCreateSharedParameter(Autodesk.Revit.ApplicationServices.Application app, string name, string group, ForgeTypeId type, bool visible)
			{
				// Throws when no shared parameter file is set. Otherwise it returns an existing
				// definition of that exact name in the group, whatever its type, or creates a new
				// one.
				DefinitionFile defFile = app.OpenSharedParameterFile();
				if (defFile == null) throw new Exception("No SharedParameter File!");

				DefinitionGroup defGroup = RawConvertSetToList<DefinitionGroup>(defFile.Groups).FirstOrDefault(g => g.Name == group);
				if (defGroup == null) defGroup = defFile.Groups.Create(group);

				Definition definition = RawConvertSetToList<Definition>(defGroup.Definitions).FirstOrDefault(d => d.Name == name);
				if (definition != null) return definition; //if the group already contains the definition, return the existing one
				definition = defGroup.Definitions.Create(new ExternalDefinitionCreationOptions(name, type));
				return definition;
			}

			public static void RawCreateProjectParameterFromExistingSharedParameter(Autodesk.Revit.ApplicationServices.Application app, string name, CategorySet cats, BuiltInParameterGroup group, bool inst)
			{
				// Uses the first definition with that exact name found in any group. It binds it
				// to the active UI document of the application, not to a document passed by the
				// caller, and throws "Invalid Name Input!" when no definition matches.
				DefinitionFile defFile = app.OpenSharedParameterFile();
				if (defFile == null) throw new Exception("No SharedParameter File!");

				var grps = defFile.Groups;
				var defs = from DefinitionGroup dg in grps
						   from ExternalDefinition d in dg.Definitions
						   where d.Name == name
						   select d;

				if (defs == null || defs.Count() < 1) throw new Exception("Invalid Name Input!");
				ExternalDefinition def = defs.First();

				// A type binding is built first and replaced by an instance binding when inst is
				// true.
				Binding bind = app.Create.NewTypeBinding(cats);
				if (inst) bind = app.Create.NewInstanceBinding(cats);

				Autodesk.Revit.DB.BindingMap map = new UIApplication(app).ActiveUIDocument.Document.ParameterBindings;
				map.Insert(def, bind, group);
			}

			public static void RawCreateProjectParameterFromNewSharedParameter(Autodesk.Revit.ApplicationServices.Application app, string defGroup, string name, ForgeTypeId type, bool visible, CategorySet cats, BuiltInParameterGroup paramGroup, bool inst)
			{
				DefinitionFile defFile = app.OpenSharedParameterFile();
				if (defFile == null) throw new Exception("No SharedParameter File!");

				// Gets or creates the group and always creates a new definition in it before
				// binding it to the active document.
				ExternalDefinition def = (defFile.Groups.get_Item(defGroup) ?? defFile.Groups.Create(defGroup)).Definitions.Create(new ExternalDefinitionCreationOptions(name, type)) as ExternalDefinition;
				Binding bind = app.Create.NewTypeBinding(cats);
				if (inst) bind = app.Create.NewInstanceBinding(cats);

				BindingMap map = new UIApplication(app).ActiveUIDocument.Document.ParameterBindings;
				map.Insert(def, bind, paramGroup);
				return;
			}

			public static void RawCreateProjectParameter(Autodesk.Revit.ApplicationServices.Application app, string name, ForgeTypeId type, bool visible, CategorySet cats, BuiltInParameterGroup group, bool inst)
			{
				string spFileName = app.SharedParametersFilename;
				// A throwaway shared parameter file is made active just long enough to create the
				// definition. The user's file is then restored and the temporary files deleted.
				string tmpFileName = Path.GetTempFileName() + ".txt"; //create a temp. file
				// Path.GetTempFileName creates "tmpN.tmp", and this file is "tmpN.tmp.txt".
				// ChangeExtension on it gives back "tmpN.tmp", so both files are deleted below.
				// The user's file is restored before the deletion, so the application no longer
				// points at the temporary file.
				using (File.Create(tmpFileName)) { }
				app.SharedParametersFilename = tmpFileName;

				//create a SharedParamDef within the context of the new Proj param. being asked for
				ExternalDefinition def = app.OpenSharedParameterFile().Groups.Create("TemporaryDefintionGroup").Definitions.Create(new ExternalDefinitionCreationOptions(name, type)) as ExternalDefinition;
				app.SharedParametersFilename = spFileName;
				File.Delete(tmpFileName);
				File.Delete(Path.ChangeExtension(tmpFileName, null));

				Binding bind = app.Create.NewTypeBinding(cats);
				if (inst) bind = app.Create.NewInstanceBinding(cats);

				BindingMap map = new UIApplication(app).ActiveUIDocument.Document.ParameterBindings;
				map.Insert(def, bind, group);

			}
		}

		internal static class LabUtils
		{
			internal const string Caption = "Revit API Labs";
			/// <summary>
			/// Caches the lowest and highest BuiltInCategory values. A value of 0 means they have
			/// not been computed yet.
			/// </summary>
			private static int _min_bic;
			private static int _max_bic;
			/// <summary>
			/// Gives "" only for 1, so 0 and 2 both give "s".
			/// </summary>
			internal static string PluralSuffix(int n)
			{
				return 1 == n ? "" : "s";
			}
			/// <summary>
			/// Gives ":" for a positive count and "." otherwise, so a message can end before an
			/// empty list.
			/// </summary>
			internal static string DotOrColon(int n)
			{
				return 0 < n ? ":" : ".";
			}
			internal static string RealString(double a)
			{
				// Keeps at most two decimals and drops trailing zeros, so 3.14159 gives "3.14" and
				// 2.0 gives "2". The decimal separator follows the current culture.
				return a.ToString("0.##");
			}
			internal static string PointString(XYZ p)
			{
				return string.Format("({0},{1},{2})", RealString(p.X), RealString(p.Y), RealString(p.Z));
			}
			/// <summary>
			/// Builds the category name, or the CLR type name when the element has no category,
			/// then adds the quoted family name for family instances and the quoted element name.
			/// For example: "Doors 'FamilyName' 'TypeName'".
			/// </summary>
			internal static string ElementDescription(Element e)
			{
				// For a wall, the element name equals the
				// wall type name, which is equivalent to the
				// family name...

				string s = e.Category == null
				  ? e.GetType().Name
				  : e.Category.Name;

				FamilyInstance fi = e as FamilyInstance;

				if (null != fi)
				{
					s += " '" + fi.Symbol.Family.Name + "'";
				}

				if (null != e.Name)
				{
					s += " '" + e.Name + "'";
				}

				return s;
			}
			/// <summary>
			/// Adds the element id as an integer after the description.
			/// </summary>
			internal static string ElementDescription(Element e, bool includeId)
			{
				string s = ElementDescription(e);

				if (includeId)
				{
					s += " " + e.Id.IntegerValue.ToString();
				}
				return s;
			}
			/// <summary>
			/// Each message goes to the debug output and then to a TaskDialog with the fixed
			/// caption.
			/// </summary>
			internal static void InfoMsg(string msg)
			{
				Debug.WriteLine(msg);

				TaskDialog.Show(Caption, msg, TaskDialogCommonButtons.Ok);
			}
			internal static void InfoMsg(string msg, string content)
			{
				Debug.WriteLine(msg);

				Debug.WriteLine(content);

				TaskDialog td = new TaskDialog(Caption);
				td.MainInstruction = msg;
				td.MainContent = content;
				td.Show();
			}
			/// <summary>
			/// msg is a format string: {0} is the count, {1} the plural suffix and {2} the
			/// punctuation. "{0} room{1}{2}" with three items gives "3 rooms:" above the items, one
			/// per line; with none it gives "0 rooms.".
			/// </summary>
			internal static void InfoMsg(string msg, List<string> content)
			{
				int cn = content.Count;

				InfoMsg(string.Format(msg, cn, PluralSuffix(cn), DotOrColon(cn)), string.Join("\n", content.ToArray()));
			}
			internal static void ErrorMsg(string msg)
			{
				Debug.WriteLine(msg);

				TaskDialog td = new TaskDialog(Caption);
				td.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
				td.MainInstruction = msg;
				td.Show();
			}
			/// <summary>
			/// Yes is the default button. The method returns true only for Yes; No or closing the
			/// dialog gives false.
			/// </summary>
			internal static bool QuestionMsg(string msg)
			{
				Debug.WriteLine(msg);

				TaskDialog d = new TaskDialog(Caption);

				d.MainIcon = TaskDialogIcon.TaskDialogIconNone;

				d.MainInstruction = msg;

				d.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;

				d.DefaultButton = TaskDialogResult.Yes;

				return TaskDialogResult.Yes == d.Show();
			}
			/// <summary>
			/// Returns the button the user chose (Yes, No or Cancel) unchanged.
			/// </summary>
			internal static TaskDialogResult QuestionCancelMsg(string msg)
			{
				Debug.WriteLine(msg);

				TaskDialog d = new TaskDialog(Caption);

				d.MainIcon = TaskDialogIcon.TaskDialogIconNone;

				d.MainInstruction = msg;

				d.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No | TaskDialogCommonButtons.Cancel;

				d.DefaultButton = TaskDialogResult.Yes;

				return d.Show();
			}
			internal static XYZ Midpoint(XYZ p, XYZ q)
			{
				// Points (0,0,0) and (2,4,6) give (1,2,3).
				return p + 0.5 * (q - p);
			}
			/// <summary>
			/// Uses the current selection when it holds exactly one element of the given type or a
			/// subclass. Otherwise it asks for a pick, where TypeSelectionFilter accepts only the
			/// exact type. Cancelling the pick gives null.
			/// </summary>
			internal static Element GetSingleSelectedElementOrPrompt(UIDocument uidoc, Type type)
			{
				Element e = null;

				ElementSet selected
				  = Revit2016_CompatibilityPatches.SelectionToElementSet(uidoc);

				if (1 == selected.Size)
				{
					ElementSetIterator ie = selected.ForwardIterator();
					ie.MoveNext();

					Type t = ((Element)ie.Current).GetType();

					if (t.Equals(type) || t.IsSubclassOf(type))
					{
						e = ie.Current as Element;
					}
				}

				if (null == e)
				{
					try
					{
						Reference r = uidoc.Selection.PickObject(
						  ObjectType.Element,
						  new TypeSelectionFilter(type),
						  string.Format("Please pick a {0} element",
							type.Name));

						e = uidoc.Document.GetElement(r);
					}
					catch (Exception)
					{

					}
				}
				return e;
			}
			/// <summary>
			/// The collector is returned unevaluated, and it includes both types and instances
			/// unless the class filter excludes one of them.
			/// </summary>
			internal static FilteredElementCollector GetElementsOfType(Document doc, Type type, BuiltInCategory bic)
			{
				FilteredElementCollector collector = new FilteredElementCollector(doc);
				collector.OfCategory(bic);
				collector.OfClass(type);
				return collector;
			}
			internal static FilteredElementCollector GetFamilyInstances(Document doc, BuiltInCategory bic)
			{
				return GetElementsOfType(doc, typeof(FamilyInstance), bic);
			}
			internal static FilteredElementCollector GetFamilySymbols(Document doc, BuiltInCategory bic)
			{
				return GetElementsOfType(doc, typeof(FamilySymbol), bic);
			}
			internal static FamilySymbol GetFirstFamilySymbol(Document doc, BuiltInCategory bic)
			{
				// The assert only acts in debug builds; in a release build a category with no
				// symbols returns null.
				FamilySymbol s = GetFamilySymbols(doc, bic).FirstElement()
				  as FamilySymbol;

				Debug.Assert(null != s, string.Format("expected at least one {0} symbol in project", bic.ToString()));

				return s;
			}
			private static Category FamilyCategory(Family f)
			{
				return f.FamilyCategory;
			}
			/// <summary>
			/// Compares the family category's integer id with the enum value, since built-in
			/// category ids use those values. Families with no category are skipped.
			/// </summary>
			internal static IEnumerable<Family> GetFamilies(Document doc, BuiltInCategory bic)
			{
				FilteredElementCollector collector
				  = new FilteredElementCollector(doc).OfClass(typeof(Family));

				IEnumerable<Element> fams =
				  from Element e in collector
				  where null != FamilyCategory(e as Family)
				  && FamilyCategory(e as Family).Id.IntegerValue.Equals((int)bic)
				  select e;

				return fams.Cast<Family>();
			}
			/// <summary>
			/// Family names are matched exactly and case-sensitively.
			/// </summary>
			internal static IEnumerable<Family> GetFamilies(Document doc, string family_name)
			{
				FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));
				return from Element e in collector
					   where e.Name.Equals(family_name)
					   select e as Family;
			}
			/// <summary>
			/// With search_for_substring true, any family whose name contains the text matches.
			/// Both modes are case-sensitive.
			/// </summary>
			internal static IEnumerable<Family> GetFamilies(Document doc, string family_name, bool search_for_substring)
			{
				FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));
				return from Element e in collector
					   where search_for_substring ? e.Name.Contains(family_name) : e.Name.Equals(family_name)
					   select e as Family;
			}
			/// <summary>
			/// Finds the first family named "Single-Flush" and shows its symbol names one per line
			/// in a message box. First throws InvalidOperationException when no such family exists.
			/// </summary>
			internal static void MyTest(Document doc)
			{
				string familyName = "Single-Flush";

				FilteredElementCollector collector = new FilteredElementCollector(doc);
				collector.OfClass(typeof(Family));

				Func<Element, bool> selectByName = delegate (Element e)
				{
					return e.Name.Equals(familyName);
				};

				Family family = collector.First<Element>(selectByName) as Family;

				FamilySymbolFilter f = new FamilySymbolFilter(family.Id);
				collector = new FilteredElementCollector(doc);
				collector.WherePasses(f);

				Func<Element, string> selectByName2 = delegate (Element e)
				{
					return e.Name;
				};

				string s = string.Join("\n", collector.Select<Element, string>(selectByName2).ToArray());

				MessageBox.Show(s.ToString(), "FamilySymbols of " + familyName);
			}
			/// <summary>
			/// Fills only the references that are still null, using the first levels the collector
			/// yields rather than the lowest and highest. They are then swapped so that bottom is
			/// lower. Levels yielded at elevations 10 then 0 give bottom at 0 and top at 10.
			/// Returns true only when both are set.
			/// </summary>
			internal static bool GetBottomAndTopLevels(Document doc, ref Level levelBottom, ref Level levelTop)
			{
				FilteredElementCollector levels = GetElementsOfType(doc, typeof(Level), BuiltInCategory.OST_Levels);

				foreach (Element e in levels)
				{
					if (null == levelBottom)
					{
						levelBottom = e as Level;
					}
					else if (null == levelTop)
					{
						levelTop = e as Level;
					}
					else
					{
						break;
					}
				}

				if (null != levelTop && levelTop.Elevation < levelBottom.Elevation)
				{
					Level tmp = levelTop;
					levelTop = levelBottom;
					levelBottom = tmp;
				}

				return null != levelBottom && null != levelTop;
			}
			/// <summary>
			/// A string is looked up as a category name and returns all of that category's
			/// elements, types included. Any other value must be a boxed BuiltInCategory and
			/// returns non-type elements whose category has material quantities.
			/// </summary>
			internal static List<Element> GetTargetInstances(Document doc, object targetCategory)
			{
				List<Element> targets;
				bool is_string_param = targetCategory.GetType().Equals(typeof(string));
				if (is_string_param)
				{
					Category queryCat = doc.Settings.Categories.get_Item(targetCategory as string);
					FilteredElementCollector m_collector = new FilteredElementCollector(doc);
					m_collector.OfCategoryId(queryCat.Id);
					targets = new List<Element>(m_collector);
				}
				else
				{
					FilteredElementCollector collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();
					collector.OfCategory((BuiltInCategory)targetCategory);

					IEnumerable<Element> queryElements = from Element elem in collector where null != elem.Category && elem.Category.HasMaterialQuantities select elem;

					targets = queryElements.ToList();
				}
				return targets;
			}
			/// <summary>
			/// Returns the first project information element, or null when the collector finds
			/// none.
			/// </summary>
			internal static Element GetProjectInfoElem(Document doc)
			{
				FilteredElementCollector projInfoCollector = new FilteredElementCollector(doc);
				projInfoCollector.OfCategory(BuiltInCategory.OST_ProjectInformation);
				return projInfoCollector.FirstElement();
			}
			/// <summary>
			/// Formats the value by storage type: doubles use RealString in internal units, and
			/// element ids appear as their integer. A string parameter with no value can give null.
			/// </summary>
			internal static string GetParameterValue(Parameter param)
			{
				string val;

				switch (param.StorageType)
				{
					case StorageType.Double:
						val = RealString(param.AsDouble());
						break;
					case StorageType.Integer:
						val = param.AsInteger().ToString();
						break;
					case StorageType.String:
						val = param.AsString();
						break;
					case StorageType.ElementId:
						val = param.AsElementId().IntegerValue.ToString();
						break;
					case StorageType.None:
						val = "?NONE?";
						break;
					default:
						val = "?ELSE?";
						break;
				}
				return val;
			}
			private static void SetMinAndMaxBuiltInCategory()
			{
				Array bics
				  = Enum.GetValues(typeof(BuiltInCategory));

				_max_bic = bics.Cast<int>().Max();
				_min_bic = bics.Cast<int>().Min();
			}

			/// <summary>
			/// Adds the enum name only when i lies strictly between the cached minimum and maximum,
			/// so the two extreme values get no name. The range is computed on first use.
			/// </summary>
			private static string BuiltInCategoryString(int i)
			{
				if (0 == _min_bic)
				{
					SetMinAndMaxBuiltInCategory();
				}

				return _min_bic < i && i < _max_bic
				  ? " " + ((BuiltInCategory)i).ToString()
				  : string.Empty;
			}
			/// <summary>
			/// A negative ElementId denotes a built-in item and is shown as its number plus the
			/// category name when one applies. Other ids are resolved and described with their id.
			/// </summary>
			internal static string GetParameterValue2(Parameter param, Document doc)
			{
				string val;

				if (StorageType.ElementId == param.StorageType && null != doc)
				{
					ElementId id = param.AsElementId();
					int i = id.IntegerValue;

					if (0 > i)
					{
						val = i.ToString() + BuiltInCategoryString(i);
					}
					else
					{
						Element e = doc.GetElement(id);

						val = ElementDescription(e, true);
					}
				}
				else
				{
					val = GetParameterValue(param);
				}

				return val;
			}
			/// <summary>
			/// Returns the existing group or a new one, and null when creating it fails.
			/// </summary>
			internal static DefinitionGroup GetOrCreateSharedParamsGroup(DefinitionFile sharedParametersFile, string groupName)
			{
				DefinitionGroup defGroup = sharedParametersFile.Groups.get_Item(groupName);
				if (null == defGroup)
				{
					try
					{
						defGroup = sharedParametersFile.Groups.Create(groupName);
					}
					catch
					{
						defGroup = null;
					}
				}
				return defGroup;
			}

			/// <summary>
			/// An existing definition with this name is returned as it is, whatever its type. A
			/// failed creation gives null.
			/// </summary>
			internal static Autodesk.Revit.DB.Definition GetOrCreateSharedParamsDefinition(DefinitionGroup defGroup, ForgeTypeId defType, string defName, bool visible)
			{
				Definition definition = defGroup.Definitions.get_Item(defName);
				if (null == definition)
				{
					try
					{
						ExternalDefinitionCreationOptions option = new ExternalDefinitionCreationOptions(defName, defType);
						definition = defGroup.Definitions.Create(option);
					}
					catch
					{
						definition = null;
					}
				}
				return definition;
			}
			/// <summary>
			/// Used by GetSingleSelectedElementOrPrompt to limit picking to one element class.
			/// </summary>
			internal class TypeSelectionFilter : ISelectionFilter
			{
				private Type _type;
				internal TypeSelectionFilter(Type type)
				{
					_type = type;
				}
				[ComVisible(false)]
				public bool AllowElement(Element e)
				{
					// The runtime type must equal the stored type exactly, so subclasses are
					// rejected.
					return e.GetType().Equals(_type);
				}

				[ComVisible(false)]
				public bool AllowReference(Reference r, XYZ p)
				{
					return true;
				}
			}
		}

		internal static class Security
		{
			/// <summary>
			/// Non-ASCII characters become '?' under ASCII encoding, so "é" and "?" hash the same.
			/// The 16-byte hash is returned as 47 characters of uppercase hex pairs joined by
			/// hyphens.
			/// </summary>
			internal static string CalculateMD5(string arg)
			{

				MD5 md5 = MD5.Create();
				byte[] data = Encoding.ASCII.GetBytes(arg);
				return BitConverter.ToString(md5.ComputeHash(data));
			}


		}

		internal class ProjectTools
		{			
			/// <summary>
			/// Returns the family instance that contains this one when it is nested, and null for
			/// non-instances or instances that are not nested.
			/// </summary>
			internal Autodesk.Revit.DB.Element GetSuperComponent(Autodesk.Revit.DB.Element elem)
			{
				Element superComponent = null;
				if (elem is FamilyInstance)
				{
					FamilyInstance fInst = (FamilyInstance)elem; //Casting type of element of (FamilyInstance) to it.
					superComponent = fInst.SuperComponent;
				}
				return superComponent;
			}

		}
	}
}
