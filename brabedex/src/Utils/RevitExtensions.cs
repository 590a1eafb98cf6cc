/*
 * Extension methods on a Revit Document that find elements or categories by class and exact name,
 * returning the first match or null. They also build name-keyed catalogs of categories, filterable
 * parameters and parameter groups. GetColorScheme resolves its category through GetCategoryByName,
 * which searches only the list from GetAllCategories. GetAllBuiltinParameters builds Parameter
 * objects through reflection on non-public API types, fields, methods and constructors.
 */
using Autodesk.Revit.DB;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;


namespace brabedex.Utils
{
    public static class RevitExtensions
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Prefers a scheme that matches both the category and the name. Otherwise it returns the
        /// category's first scheme and logs a warning, and the result is null when the category has
        /// no scheme at all.
        /// </summary>
        public static ColorFillScheme GetColorScheme(this Document doc, Category category, string schemeName)
        {
            Category cat = doc.GetCategoryByName(category.Name);

            // The query is lazy, so each FirstOrDefault below runs the collector again.
            IEnumerable<ColorFillScheme> docColorSchemes = new FilteredElementCollector(doc)
                .OfClass(typeof(ColorFillScheme))
                .Cast<ColorFillScheme>();
            
            ColorFillScheme colorScheme = docColorSchemes.FirstOrDefault(x => x.CategoryId == cat.Id && x.Name == schemeName);
            if (colorScheme == null)
            {
                colorScheme = docColorSchemes.FirstOrDefault(x => x.CategoryId == cat.Id);
                // The warning is logged even when the fallback is also null, and in that case the
                // default scheme name in the message is null.
                Logger.Warn("'{Scheme}' Color Scheme cannot be found. Applying default Room color Scheme '{DefaultScheme}'", schemeName, colorScheme?.Name);
            }

            return colorScheme;
        }

        /// <summary>
        /// The name match is exact and case-sensitive, and only categories that allow bound
        /// parameters are searched.
        /// </summary>
        public static Category GetCategoryByName(this Document doc, string name)
        {
            return doc.GetAllCategories()
                .FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// With no argument it looks for the pattern named "&lt;Solid fill&gt;" and returns null if
        /// no pattern has that name.
        /// </summary>
        public static FillPatternElement GetFillPattern(this Document doc, string name = "<Solid fill>")
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(FillPatternElement))
                .Cast<FillPatternElement>()
                .FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Maps each filterable category's name to the display names of its filterable parameters.
        /// </summary>
        public static Dictionary<string, List<string>> GetParametersByCategory(this Document doc)
        {
            ICollection<ElementId> elIds = ParameterFilterUtilities.GetAllFilterableCategories();
            List<Category> categories = elIds.Select(c => Category.GetCategory(doc, c)).ToList();

            Dictionary<string, List<string>> catParams = [];

            foreach (ElementId elId in elIds)
            {
                List<string> catParamNames = [];

                Category cat = Category.GetCategory(doc, elId);
                // A filterable category id that has no Category in this document is skipped.
                if (cat == null)
                {
                    continue;
                }

                // Passing a single category makes "parameters in common" equal to that category's
                // own filterable parameters.
                List<ElementId> catVect = [elId];
                ICollection<ElementId> paramElemIds = ParameterFilterUtilities.GetFilterableParametersInCommon(doc, catVect);

                if (paramElemIds != null)
                {
                    foreach (ElementId paramId in paramElemIds)
                    {
                        // An id that does not resolve to a ParameterElement is read as a built-in
                        // parameter, and its integer value is cast to the enum so its localized
                        // label can be used.
                        if (doc.GetElement(paramId) is ParameterElement paramElem)
                        {
                            catParamNames.Add(paramElem.Name);
                        }
                        else
                        {
                            //ex < derived from an Element's Type >
                            BuiltInParameter bip = (BuiltInParameter)paramId.Value;
                            catParamNames.Add(LabelUtils.GetLabelFor(bip));
                        }
                    }
                }

                // When two categories share a name, the longer parameter list is kept and a tie
                // keeps the first. For example, 12 names then 15 names keeps 15, and 15 then 12
                // also keeps 15.
                if (catParams.ContainsKey(cat.Name))
                {
                    List<string> existingValue = catParams[cat.Name];
                    if (existingValue.Count < catParamNames.Count)
                    {
                        catParams[cat.Name] = catParamNames;
                    }
                }
                else
                {
                    catParams.Add(cat.Name, catParamNames);
                }
            }

            return catParams;
        }

        /// <summary>
        /// Builds one Parameter for each BuiltInParameter enum value. It fills an internal
        /// ElementId with the value and passes it, with the document's internal handle, to a
        /// non-public Parameter constructor.
        /// </summary>
        public static List<Parameter> GetAllBuiltinParameters(this Document doc)
        {
            Type docType = typeof(Document);
            Type parameterType = typeof(Parameter);

            Assembly apiAssembly = Assembly.GetAssembly(parameterType);

            Type aDocumentType = apiAssembly.GetType("ADocument");
            Type elementIdType = apiAssembly.GetType("ElementId");

            // Grab the field we need to set internally on the ElementId object to our BuiltInParameter
            FieldInfo builtInParameterField = elementIdType.GetField("<alignment member>", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);

            // Get the internal getADocument method
            MethodInfo docGetter = docType.GetMethod("getADocument", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);

            // The constructor is looked up by its exact signature: a pointer to the internal
            // document type and a pointer to ElementId.
            ConstructorInfo parameterConstructor = parameterType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, new[] { aDocumentType.MakePointerType(), elementIdType.MakePointerType() }, null);

            Array values = Enum.GetValues(typeof(BuiltInParameter));
            // The capacity is preset to the number of enum values, since one parameter is added
            // for each.
            List<Parameter> parameters = new(values.Length);

            foreach (BuiltInParameter item in values)
            {
                object elemId = Activator.CreateInstance(elementIdType);
                // A fresh ElementId instance is created for each enum value, and its non-public
                // field is set to that value.
                builtInParameterField.SetValue(elemId, item);

                // The constructor takes a pointer, so the id is copied into unmanaged memory of its
                // own size and that memory is freed once the parameter is built.
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(elemId));
                Marshal.StructureToPtr(elemId, ptr, false);

                // The internal document handle is fetched again on every iteration and passed
                // along with the pointer to the marshaled id.
                object param = parameterConstructor.Invoke(new object[] { docGetter.Invoke(doc, null), ptr });

                parameters.Add((Parameter)param);
                
                Marshal.FreeHGlobal(ptr);
            }

            return parameters;
        }

        /// <summary>
        /// Retrieves all built-in parameter groups in the Revit document.
        /// </summary>
        public static Dictionary<string, ForgeTypeId> GetAllBuiltInParameterGroups(this Document doc)
        {
            
            IList<ForgeTypeId> builtInGroupIds = ParameterUtils.GetAllBuiltInGroups();
            IList<ForgeTypeId> builtInParameterIds = ParameterUtils.GetAllBuiltInParameters();

            // Get all properties from GroupTypeId, which are parameter groups
            List<PropertyInfo> forgeTypeIdCategoryProperties = typeof(GroupTypeId).GetProperties().ToList();
            
            // The dictionary keys are GroupTypeId property names and the values are the
            // ForgeTypeIds those properties return.
            Dictionary<string, ForgeTypeId> dict = [];
            foreach (PropertyInfo pi in forgeTypeIdCategoryProperties)
            {
                // For a static property the target argument is ignored, and `as` yields null for
                // any property whose value is not a ForgeTypeId.
                dict.Add(pi.Name, pi.GetValue(pi) as ForgeTypeId);
            }
            
            return dict;
        }

        /// <summary>
        /// With no argument it looks for the material named "Default", and returns null if there is
        /// none.
        /// </summary>
        public static Material GetMaterial(this Document doc, string name = "Default")
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(Material))
                .Cast<Material>()
                .FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// With no argument it looks for "Level 1". The first level in collector order with that
        /// exact name wins.
        /// </summary>
        public static Level GetLevelByName(this Document doc, string name = "Level 1")
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(Level))
                .Cast<Level>()
                .Where(l => l.Name == name)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the first non-template floor plan whose generating level has the same id as
        /// level, or null. Views with no generating level are skipped.
        /// </summary>
        public static ViewPlan GetFloorPlanByLevel(this Document doc, Level level)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .Where(v => v.IsTemplate == false &&
                            v.ViewType == ViewType.FloorPlan &&
                            v.GenLevel != null &&
                            v.GenLevel.Id == level.Id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Keeps only the categories that accept bound parameters, which limits what
        /// GetCategoryByName can find.
        /// </summary>
        public static List<Category> GetAllCategories(this Document doc)
        {
            List<Category> categories = [];
            Categories revitCategories = doc.Settings.Categories;
            foreach (Category category in revitCategories)
            {
                if (category.AllowsBoundParameters)
                {
                    categories.Add(category);
                }
            }

            return categories;
        }

        public static List<Level> GetAllLevels(this Document doc)
        {
            FilteredElementCollector levelsCollector = new(doc);
            levelsCollector.OfClass(typeof(Level));
            return levelsCollector.Cast<Level>().ToList();
        }

        /// <summary>
        /// classType must be a type the collector's OfClass filter accepts.
        /// </summary>
        public static List<Element> GetAllElementsOfClass(this Document doc, Type classType)
        {
            FilteredElementCollector collector = new(doc);
            collector.OfClass(classType);
            return collector.ToElements().ToList();
        }

        /// <summary>
        /// Returns the first view family type of the requested family in collector order, 3D by
        /// default, or null if the document has none.
        /// </summary>
        public static ViewFamilyType GetViewFamilyType(this Document doc, ViewFamily viewFamily = ViewFamily.ThreeDimensional)
        {
            FilteredElementCollector collector = new(doc);
            IEnumerable<ViewFamilyType> viewFamilyTypes = collector.OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>();

            foreach (ViewFamilyType viewFamilyType in viewFamilyTypes)
            {
                if (viewFamilyType.ViewFamily.Equals(viewFamily))
                {
                    return viewFamilyType;
                }
            }

            return null;
        }

    }
}
