/*
 * Builds property tree views over the current access instance and keeps one PropertyManager per
 * view in a static map keyed by the control. CreatePropertyGrid adds the tree to its parent and
 * registers a manager that CreatePropertyManager builds from the GUI config XMLs. It then wires
 * settings, columns, displayed objects and a Reset method, all of which rely on that map entry.
 * The manager turns an instance's entity type name and the current view name into the forest of
 * properties shown. SetParentObject must run before Create, because the grid reads programState
 * and guiConfiguration. Disposing a tree removes its map entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

// interfaces etc
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data;

// datastructures
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Collections;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;

// tree view stuff
using torneTec.Common.PropertyTreeView;

// Gui data structures and misc
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIDataStructures.Column;
using torneTec.Common.Foundation.GUIDataStructures.ControlSelector;

// HBC specific Data structures and help functions
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.DataAccessor;

using TorneTec.Hbc.Data.Helpers.Helpers;

namespace torneTec.EIF.GUI.Library
{
	
    public class PropertyTreeViewHelper : IFGUILibrarySetGetObject,
		IFGUIPropertyTreeCreateControl
    {
        /// <summary>
        /// Key of the per-control setting that holds the view name passed to the PropertyManager;
        /// it starts as "All".
        /// </summary>
        private const string PropertyCurrentViewName = "CurrentView";
        private object baseObject = null;

        private IProgramState programState = null;
		GuiConfiguration guiConfiguration = null;

        /*** IFGUILibrarySetGetObject methods *****/

        public object GetObject()
        {
            // Returns the helper itself as the library object.
            return this;
        }

        /// <summary>
        /// Expects parent to be a GuiConfiguration; any other object yields null, and the next line
        /// then throws NullReferenceException.
        /// </summary>
        public void SetParentObject( object parent )
        {
            GuiConfiguration guiConfiguration = parent as GuiConfiguration;
            programState = guiConfiguration.ProgramState;
			this.guiConfiguration = guiConfiguration;
        }

        /**** IFGUIPropertyTreeCreateControl *****/

        public Control Create(Control parent, string viewName, List<string> guiConfigXMLs)
        {
            return CreatePropertyGrid(parent, viewName, guiConfigXMLs);
        }

        public PropertyTreeViewHelper( object baseObject )
	    {
            this.baseObject = baseObject;
            // The map is static and shared by all helpers, so the first one creates it.
            if (GUIPropManagerLib == null)
                GUIPropManagerLib = new Dictionary<Control, PropertyManager<QualifiedInstance>>();
        }

        /// <summary>
        /// Holds the PropertyManager for each tree view created by CreatePropertyGrid; the settings
        /// and relevant-property closures look it up by control.
        /// </summary>
        static Dictionary<Control, PropertyManager<QualifiedInstance>> GUIPropManagerLib;

		static private PropertyManager<QualifiedInstance> CreatePropertyManager(List<string> guiConfigXMLs)
		{
			PropertyManager<QualifiedInstance> pM = null;

			// Maps an instance to a type key: its EntityTypeName if pM has that type registered,
			// otherwise "AllType". For example, an unregistered or null name gives "AllType". pM
			// is captured here but only assigned below, so this must not run before the manager is
			// constructed.
			Functor<QualifiedInstance, object> getTypeFunctor = delegate(QualifiedInstance qI)
			{
				Access access = qI.Access;
				IDataAccessor<string> typeAccessor = access.DataAspect.GetDataAccessor<string>("EntityTypeName");
                string qualifiedType = typeAccessor.GetValue(qI.ObjectBase);
                if ((qualifiedType != null) && (pM.IsRegisteredType(qualifiedType)))
                {
                    return qualifiedType;
                }
                else
                {
                    return "AllType";
                }
			};

			pM = new PropertyManager<QualifiedInstance>(getTypeFunctor, null);
			// Type names serve as their own keys, so lookup by name is the identity.
			pM.FindTypeFunctor = delegate(string s) { return s; };

			// Matches the "All" value that InitializeAdditionalDataForPropertyView stores as the
			// starting view.
			pM.DefaultView = "All";
			ExtendedDictionary<string, IProperty<QualifiedInstance, object>> progVarDictionary = new ExtendedDictionary<string, IProperty<QualifiedInstance, object>>();

			// Builds a property for a name: "@Speed" reads field "Speed" through a read-only
			// wrapper, while "Speed" gets the accessor unwrapped. In both cases the caption is the
			// full name given, "@" included.
			Functor<string, IProperty<QualifiedInstance, object>> findProgVarFunctor = delegate(string s)
			{
                IProperty<QualifiedInstance, object> prop = null;
				string localConstPrefix = "@";

				if (s.StartsWith(localConstPrefix))
				{
					string fieldName = s.Substring(localConstPrefix.Length);
					
					prop = QualifiedInstanceHelper.GetProperty<object>(
                                        delegate(Access access)
					                    {
                                            IDataAccessor<object> dataAccessor = 
                                                    access.DataAspect.GetDataAccessor<object>(fieldName);

                                            return new ReadOnlyDecoratorDataAccessor<object>(dataAccessor);
                                        });
				}
				else
				{
					prop = QualifiedInstanceHelper.GetProperty<object>(
												delegate(Access access)
												{
													return access.DataAspect.GetDataAccessor<object>(s);
												});
				}

				SimpleProperty<QualifiedInstance, object> captionedProp = SimpleProperty<QualifiedInstance, object>.CreateWithDictionary(prop);
				captionedProp.SetAdditionalInformation("Caption", s);
				return captionedProp;
			};

            progVarDictionary.SetDefaultFunction(findProgVarFunctor);
			progVarDictionary.CacheCaculatedValue = true;

			// pM resolves property names through progVarDictionary, whose default function is
			// findProgVarFunctor.
			pM.FindPropertyFunctor = progVarDictionary.Apply;

			SimpleInterpreter interpreter = pM.GetDefaultInterpreter();

			// With a null or empty list, or only blank entries, nothing is interpreted and pM
			// keeps its defaults; otherwise each XML runs through the interpreter in list order.
			if ((guiConfigXMLs != null) && (guiConfigXMLs.Count > 0))
			{
				foreach (string guiConfigXML in guiConfigXMLs)
				{
					if (!string.IsNullOrEmpty(guiConfigXML))
					{
						interpreter.Interpret(guiConfigXML);
					}
				}
			}

			return pM;
		}


        // TreeView
        public Control CreatePropertyGrid(Control parent, string viewName, List<string> guiConfigXMLs)
        {
            // Stored on parent before the tree exists; the later Access lookups on tV pass true
            // and run after tV has joined parent's Controls.
            AdditionalControlData.SetAdditionalData(parent, "Access", programState.CurrentAccessInstance);

            Functor<IProperty<QualifiedInstance, object>, string> treeNodeNameCreationFunctor = null;

            PropertyTreeView<QualifiedInstance> tV =
                    new PropertyTreeView<QualifiedInstance>(null, true, treeNodeNameCreationFunctor);
            
            parent.Controls.Add(tV);
            // The manager must be registered before the two calls below, which fetch it from the
            // map by tV.
            GUIPropManagerLib.Add(tV, CreatePropertyManager(guiConfigXMLs));
            // Drops the map entry once the tree is disposed, so the static map no longer holds
            // that control.
            tV.Disposed += (e, k) => { GUIPropManagerLib.Remove(tV); };

            // visualization settings property
            IProperty<string, object> settingsVisProperty = InitializeAdditionalDataForPropertyView(tV);

            tV.RelevantPropertyProperty = GetRelevantPropertyProperty(settingsVisProperty, tV);

            // Each column edits through a TransactionOnAccess for the tree's Access, also gets its
            // own SimpleTransaction, and takes name1 as its caption.
            tV.ColumnCreationFunctor = 
                delegate(IProperty<IGenericObject, object> prop1, string name1)
                {
                    Access access = (Access)AdditionalControlData.GetAdditionalData(tV, "Access", true);

                    PropertyColumn<IGenericObject> column = 
                                    new PropertyColumn<IGenericObject>(prop1);

                    column.SetLocalCaption(name1);
                    column.LocalTransaction = new TransactionOnAccess(access);
                    column.ExplicitTransaction = new torneTec.Common.Foundation.BasicDataStructures.Transaction.SimpleTransaction();

                    return column;
                };

            tV.TreeInitiallyExpandedFunctor = null;

            Access access1 = (Access)AdditionalControlData.GetAdditionalData(tV, "Access", true);
            // Exposes the default read set of access1 as QualifiedInstances. Going in, an instance
            // bound to any other Access object is refused (false, oB null); coming out, each
            // object base is wrapped with access1.
            tV.DisplayedObjects =
                new TranslatedSet<QualifiedInstance, IObjectBase>(
                        delegate(out IObjectBase oB, QualifiedInstance qI)
                        {
                            oB = null;

                            if (!ReferenceEquals(qI.Access, access1))
                            {
                                return false;
                            }
                            oB = qI.ObjectBase;
                            return true;
                        },
                        delegate(IObjectBase oB)
                        {
                            return new QualifiedInstance(access1, oB);
                        },
                        guiConfiguration.GetDefaultReadSet(access1),
                        null
                    );

            tV.VisualizationModifierSettings = settingsVisProperty;

            ///// Init ViewSettings ////
            Functor<Control, IFunction<string, object>, object> resetView =
                    delegate(Control ctrl, IFunction<string, object> args)
                    {
                        Object mainGUI = Object.CreateObject<Object>( "torneTec.EIF.MainGUI" );
                        IFMainGUI ifMainGUI = Object.GetInterface<IFMainGUI>( mainGUI );

                        ifMainGUI.RemoveControl(parent, ctrl);

                        // remove control from windowmanager
                        this.guiConfiguration.WindowManager.RemoveControl(ctrl);

                        // remove control from controllib
                        PropertyTreeViewHelper.GUIPropManagerLib.Remove(ctrl);

                        Control ctrl1 = CreatePropertyGrid(parent, viewName, guiConfigXMLs);

                        ifMainGUI.AddNewControl(parent, viewName, ctrl1);

                        return null;
                    };

            AdditionalControlData.AddMethod(tV, "Reset", resetView);
            this.guiConfiguration.WindowManager.AssociateData(tV, "CurrentAccessInstance");

            // Called only after all functors and properties above have been set.
            tV.FinishInitialization();

            tV.Dock = DockStyle.Fill;
            tV.Show();
            return tV;
        }

        /// <summary>
        /// Requires ctrl to be in the map already; returns a property over the single "CurrentView"
        /// setting, typed by the manager's view type.
        /// </summary>
        private IProperty<string, object> InitializeAdditionalDataForPropertyView(Control ctrl)
        {
            PropertyManager<QualifiedInstance> pM;
            GUIPropManagerLib.TryGetValue(ctrl, out pM);

            AdditionalControlData.SetAdditionalDataType(ctrl, PropertyCurrentViewName, pM.GetViewType());

            AdditionalControlData.SetAdditionalData(ctrl, PropertyCurrentViewName, "All");

            Set<string> settingNames = new Set<string>();
            settingNames.Add(PropertyCurrentViewName);

            return AdditionalControlData.GetAdditionalDataAsProperty(ctrl, settingNames);
        }

        // relevant property
        private IProperty<QualifiedInstance, IForest<IProperty<QualifiedInstance, object>>> GetRelevantPropertyProperty(
                IProperty<string, object> settingsVisProperty, Control ctrl)
        {
            SimpleProperty<QualifiedInstance, IForest<IProperty<QualifiedInstance, object>>> relevantProperty =
                            new SimpleProperty<QualifiedInstance, IForest<IProperty<QualifiedInstance, object>>>();

            // Each read looks up ctrl's manager afresh and applies it to the current view name and
            // the instance; with view "All" this is pM.Apply("All", oB).
            relevantProperty.SetGetterFunction(
                delegate(QualifiedInstance oB)
                {
                    PropertyManager<QualifiedInstance> pM;
                    GUIPropManagerLib.TryGetValue(ctrl, out pM);
                    return (IForest<IProperty<QualifiedInstance, object>>)pM.Apply((string)settingsVisProperty.GetterFunction.Apply(PropertyCurrentViewName), oB);
                }
                );

            // Any settings change raises relevantProperty's event with null args, so its listeners
            // learn that the forest may now differ.
            settingsVisProperty.Changed += new VoidFunctor<object, PropertyChangedEventArgs<string, object>>(
                #region delegate
                delegate(object o, PropertyChangedEventArgs<string, object> eA)
                {
                    relevantProperty.RaiseEvent(null as PropertyChangedEventArgs<QualifiedInstance, IForest<IProperty<QualifiedInstance, object>>>);
                }
                #endregion
                );

            return relevantProperty;
        }

        // control Selector
        private Functor<IProperty<string, object>, string, IControlSelector> GetControlSelectorFunctor(
                                                                    VoidFunctor<IProperty<string, object>, string, object> changedFunctor)
        {
            // Delegates to the default selector functor from ControlSelectorHelper.
            return ControlSelectorHelper.GetDefaultControlSelectorFunctor(changedFunctor);
        }

        public void AddStandardSimpleInterpreterCommands(SimpleInterpreter sI)
        {
        }
    }
}
