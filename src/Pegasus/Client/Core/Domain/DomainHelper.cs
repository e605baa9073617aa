/*
 * Builds the fixed lookup data the measurement views draw on: per-application lists of
 * DynamicColumn definitions, unit and protein-type choices, and localized display names for
 * application keys. Column lists and type lists are built new on every call, so a caller's changes
 * never reach another call. The two unit lists are instead built once into static fields, and the
 * same instances are returned afterwards. Unit lookups by name or id fall back to the unit
 * configured in ConfigurationData when nothing matches. Several column builders start from a base
 * list and then append or insert by position, keyed on a case-sensitive application string, so the
 * order of those steps fixes the final column layout.
 */
using System;
using System.Collections.Generic;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using System.Linq;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.Domain
{
    public static partial class DomainHelper
    {
        /// <summary>
        /// Cache behind GetNucleicAcidUnits. It stays null until the first call fills it, and that
        /// same list instance is returned on every later call.
        /// </summary>
        static List<NucleicAcidUnit> _nucleicAcidsUnits;

        /// <summary>
        /// Cache behind GetProteinUnits. It is filled on the first call and then shared by every
        /// later call and by both protein unit lookups.
        /// </summary>
        static List<ProteinUnit> _proteinUnits;

        /// <summary>
        /// Returns three columns: baseline correction is checked, while location and path length
        /// are not. Every column carries Order -1.
        /// </summary>
        public static List<DynamicColumn> GetUvVisDynamicColumns()
        {
            return new List<DynamicColumn>
               {
                  new DynamicColumn {HeaderText = Strings.BaselineCorrection, Order = -1,IsChecked = true,ColumnName = "Baseline"},

                  new DynamicColumn {HeaderText = Strings.Location, Order = -1,IsChecked = false,ColumnName = "Location"},

                  new DynamicColumn()
                     {HeaderText = Strings.UvVisMeasureView_PathlengthUsed, Order = -1, IsChecked = false, ColumnName = "PathLength"}
            };
        }

        /// <summary>
        /// The cache is filled only on the first call, in the order ng/µL, µg/mL, µg/µL. Callers
        /// get the cached instance itself, so anything a caller adds or removes changes what every
        /// later call and both lookup methods see.
        /// </summary>
        public static List<NucleicAcidUnit> GetNucleicAcidUnits()
        {
            if (_nucleicAcidsUnits == null)
            {
                _nucleicAcidsUnits = new List<NucleicAcidUnit>();
                _nucleicAcidsUnits.Add(new NucleicAcidUnit { UnitName = "ng/µL", UnitId = NucleicAcidUnitsEnum.Ng });
                _nucleicAcidsUnits.Add(new NucleicAcidUnit { UnitName = "µg/mL", UnitId = NucleicAcidUnitsEnum.Ugmg });
                _nucleicAcidsUnits.Add(new NucleicAcidUnit { UnitName = "µg/µL", UnitId = NucleicAcidUnitsEnum.Ug });
            }

            return _nucleicAcidsUnits;
        }

        /// <summary>
        /// Matches UnitName exactly, including case and the µ character. A null, empty or unknown
        /// name yields the unit for ConfigurationData.NucleicAcidUnit, found through
        /// GetNucleicAcidUnitById. For example, "µg/mL" returns the Ugmg entry, while "ug/mL" falls
        /// back to the configured unit.
        /// </summary>
        public static NucleicAcidUnit GetNucleicAcidUnitByName(string unitName)
        {
            return GetNucleicAcidUnits().FirstOrDefault(i => i.UnitName == unitName) ??
                   GetNucleicAcidUnitById(ConfigurationData.NucleicAcidUnit);
        }

        /// <summary>
        /// An id with no cached entry is replaced by ConfigurationData.NucleicAcidUnit and looked
        /// up again through this same method. The fallback therefore relies on the configured id
        /// being one of the three cached entries.
        /// </summary>
        public static NucleicAcidUnit GetNucleicAcidUnitById(NucleicAcidUnitsEnum unitId)
        {
            return GetNucleicAcidUnits().FirstOrDefault(i => i.UnitId == unitId) ??
                   GetNucleicAcidUnitById(ConfigurationData.NucleicAcidUnit);
        }


        /// <summary>
        /// Column layout depends on the exact, case-sensitive application key. dsDNA and RNA give
        /// 12 columns, oDNA and oRNA give 10, and any other key, including null, gives 9.
        /// </summary>
        public static List<DynamicColumn> GetNucleicAcidDynamicColumns(string application)
        {
            // Base positions: 0 260/280, 1 260/230, 2 A260, 3 A280, 4 Nucleic AcidFactor, 5
            // Baseline, 6 Location, 7 PathLength. Only the first four start checked.
            var columns =
               new List<DynamicColumn>
               {
                  new DynamicColumn {HeaderText = Strings.A260A280, Order = -1,IsChecked = true,ColumnName = "260/280"},

                  new DynamicColumn {HeaderText = Strings.A260A230, Order = -1,IsChecked = true,ColumnName = "260/230"},

                  new DynamicColumn {HeaderText = Strings.A260, Order = -1,IsChecked = true,ColumnName = "A260"},

                  new DynamicColumn {HeaderText = Strings.A280, Order = -1,IsChecked = true,ColumnName = "A280"},

                  new DynamicColumn {HeaderText = Strings.NucleicAcidFactor, Order = -1,IsChecked = false,ColumnName = "Nucleic AcidFactor"},

                  new DynamicColumn {HeaderText = Strings.BaselineCorrection, Order = -1,IsChecked = false,ColumnName = "Baseline"},

                  new DynamicColumn {HeaderText = Strings.Location, Order = -1,IsChecked = false,ColumnName = "Location"},

                  new DynamicColumn()
                     {HeaderText = Strings.UvVisMeasureView_PathlengthUsed, Order = -1, IsChecked = false, ColumnName = "PathLength"}
               };

            // Appends Contaminants and Corrected at positions 8 and 9. MonitorWavelength is only
            // added after this step, so these two sit before it.
            if (application == "dsDNA" || application == "RNA")
            {
                columns.AddRange(new List<DynamicColumn>
                {
                    new DynamicColumn() {HeaderText = Strings.Contaminant, Order = -1, IsChecked = false, ColumnName = "Contaminants"},
                   new DynamicColumn {HeaderText = Strings.Corrected, Order = -1, IsChecked = false, ColumnName = "Corrected"}
                });
            }

            // Inserting at 6 places OligoSequence just before Location. Location and PathLength
            // shift to positions 7 and 8.
            if (application == "oDNA" || application == "oRNA")
            {
                columns.Insert(6, new DynamicColumn {HeaderText = Strings.OligoSequence, Order = -1, IsChecked = false, ColumnName = "OligoSequence"});
            }

            // Appended after every application-specific column except Species. For a key that is
            // neither nucleic type, it ends at position 8 of 9.
            columns.Add(new DynamicColumn { HeaderText = Strings.MonitorWavelength, Order = -1, IsChecked = false, ColumnName = "MonitorWavelength" });

            // At this point a dsDNA or RNA list holds 11 entries, with MonitorWavelength at
            // position 10. Inserting Species at 10 puts it between Corrected and
            // MonitorWavelength. This relies on the earlier AddRange; on a shorter list, Insert at
            // 10 would throw ArgumentOutOfRangeException.
            if (application == "dsDNA" || application == "RNA")
            {
                columns.Insert(10, new DynamicColumn { HeaderText = Strings.Species, Order = -1, IsChecked = false, ColumnName = "Species" });
            }

            return columns;
        }

        /// <summary>
        /// Maps the enum to its display string. Any value other than Ug, including Mg, yields
        /// "mg/mL".
        /// </summary>
        public static string GetProteinUnits(ProteinUnitsEnum proteinUnits)
        {
            switch (proteinUnits)
            {
                case ProteinUnitsEnum.Mg:
                    return "mg/mL";
                case ProteinUnitsEnum.Ug:
                    return "µg/mL";
                default:
                    return "mg/mL";
            }
        }

        /// <summary>
        /// Same lazy pattern as the nucleic acid units: two entries, built once, and the shared
        /// instance returned each time.
        /// </summary>
        public static List<ProteinUnit> GetProteinUnits()
        {
            if (_proteinUnits == null)
            {
                _proteinUnits = new List<ProteinUnit>();
                _proteinUnits.Add(new ProteinUnit { UnitName = "mg/mL", UnitId = ProteinUnitsEnum.Mg });
                _proteinUnits.Add(new ProteinUnit { UnitName = "µg/mL", UnitId = ProteinUnitsEnum.Ug });
            }

            return _proteinUnits;
        }

        /// <summary>
        /// Exact string match on UnitName. A miss falls back to the unit for
        /// ConfigurationData.ProteinUnits through GetProteinUnitById.
        /// </summary>
        public static ProteinUnit GetProteinUnitByName(string unitName)
        {
            return GetProteinUnits().FirstOrDefault(i => i.UnitName == unitName) ?? GetProteinUnitById(ConfigurationData.ProteinUnits);
        }

        /// <summary>
        /// An unmatched id is retried with ConfigurationData.ProteinUnits, so that configured id
        /// must have an entry in the cached list.
        /// </summary>
        public static ProteinUnit GetProteinUnitById(ProteinUnitsEnum unitId)
        {
            return GetProteinUnits().FirstOrDefault(i => i.UnitId == unitId) ?? GetProteinUnitById(ConfigurationData.ProteinUnits);
        }

        /// <summary>
        /// Returns a new array on each call. It holds the same three strings that GetDyeUnit can
        /// return.
        /// </summary>
        public static string[] GetDyesUnitsArray()
        {
            return new[] { "pmol/µL", "µM", "mM" };
        }

        /// <summary>
        /// Enum values outside the three listed cases fall past the switch and return an empty
        /// string rather than throwing.
        /// </summary>
        public static string GetDyeUnit(DyeUnitsEnum unit)
        {
            switch (unit)
            {
                case DyeUnitsEnum.PmolL:
                    return "pmol/µL";
                case DyeUnitsEnum.Um:
                    return "µM";
                case DyeUnitsEnum.Mm:
                    return "mM";
            }

            return "";
        }

        #region ProteinA280

        /// <summary>
        /// Returns twelve columns for the A280 view. Only A280, 260/280 and ProteinType start
        /// checked, and MonitorWavelength is last.
        /// </summary>
        public static List<DynamicColumn> GetProteinA280DynamicColumns()
        {
            var columns =
               new List<DynamicColumn>
               {
                  new DynamicColumn {HeaderText = Strings.A280, Order = -1, IsChecked = true, ColumnName = "A280"},
                  new DynamicColumn {HeaderText = Strings.A260A280, Order = -1, IsChecked = true, ColumnName = "260/280"},
                  new DynamicColumn {HeaderText = Strings.ProteinType, Order = -1, IsChecked = true, ColumnName = "ProteinType"},
                  new DynamicColumn {HeaderText = Strings.BaselineCorrection, Order = -1, IsChecked = false, ColumnName = "Baseline"},
                  new DynamicColumn {HeaderText = Strings.Location, Order = -1, IsChecked = false, ColumnName = "Location"},
                  new DynamicColumn() {HeaderText = Strings.UvVisMeasureView_PathlengthUsed, Order = -1, IsChecked = false, ColumnName = "PathLength"},
                  new DynamicColumn {HeaderText = Strings.ExtCoeff, Order = -1, IsChecked = false, ColumnName = "ExtCoeff"},
                  new DynamicColumn {HeaderText = Strings.strE1000, Order = -1, IsChecked = false, ColumnName = "E1000"},
                  new DynamicColumn {HeaderText = Strings.strMW, Order = -1, IsChecked = false, ColumnName = "MW"},
                  new DynamicColumn {HeaderText = Strings.Contaminant, Order = -1, IsChecked = false, ColumnName = "Contaminants"},
                  new DynamicColumn {HeaderText = Strings.Corrected, Order = -1, IsChecked = false, ColumnName = "Corrected"},
                  new DynamicColumn { HeaderText = Strings.MonitorWavelength, Order = -1, IsChecked = false, ColumnName = "MonitorWavelength" }
               };


            return columns;
        }

        /// <summary>
        /// Returns eight columns. The A205 method column is stored under ColumnName "ProteinType",
        /// the same key the A280 list uses for its protein type column.
        /// </summary>
        public static List<DynamicColumn> GetProteinA205DynamicColumns()
        {
            var columns =
               new List<DynamicColumn>
               {
                   new DynamicColumn {HeaderText = Strings.strA205, Order = -1, IsChecked = true, ColumnName = "A205"},
                  new DynamicColumn {HeaderText = Strings.A280, Order = -1, IsChecked = true, ColumnName = "A280"},
                  new DynamicColumn {HeaderText = Strings.ProteinA205Method, Order = -1, IsChecked = true, ColumnName = "ProteinType"},
                  new DynamicColumn {HeaderText = Strings.ExtinctionCoefficient, Order = -1, IsChecked = false, ColumnName = "ExtCoeff"},
                  new DynamicColumn {HeaderText = Strings.BaselineCorrection, Order = -1, IsChecked = false, ColumnName = "Baseline"},
                  new DynamicColumn {HeaderText = Strings.Location, Order = -1, IsChecked = false, ColumnName = "Location"},
                  new DynamicColumn() {HeaderText = Strings.UvVisMeasureView_PathlengthUsed, Order = -1, IsChecked = false, ColumnName = "PathLength"},
                  new DynamicColumn { HeaderText = Strings.MonitorWavelength, Order = -1, IsChecked = false, ColumnName = "MonitorWavelength" }
               };


            return columns;
        }

        /// <summary>
        /// Seven entries, starting with a None placeholder that has no Description. IsMolar is set
        /// true only on OtherProtein and explicitly false on OtherProteinE1.
        /// </summary>
        public static List<ProteinType> GetPredefinedProteinA280Types()
        {
            return new List<ProteinType>
               {
                   new ProteinType {Name = Strings.SelectType, Type = ProteinTypeEnum.None},
                   new ProteinType {Name = Strings.ProteinType1Abs, Type = ProteinTypeEnum.Protein1, Description = Strings.strDescriptionAbs },
                   new ProteinType {Name = Strings.ProteinTypeBSA, Type = ProteinTypeEnum.Bsa, Description = Strings.strDescriptionBSA},
                   new ProteinType {Name = Strings.ProteinTypeIgG, Type = ProteinTypeEnum.Igg, Description = Strings.strDescriptionIgG},
                   new ProteinType {Name = Strings.ProteinTypeLysozyme, Type = ProteinTypeEnum.Lysozyme, Description = Strings.strDescriptionLysozyme},
                   new ProteinType {Name = Strings.ProteinTypeEMW, Type = ProteinTypeEnum.OtherProtein, Description = Strings.strDescriptionMW, IsMolar = true},
                   new ProteinType {Name = Strings.ProteinTypeE, Type = ProteinTypeEnum.OtherProteinE1, Description = Strings.strDescriptionE, IsMolar = false}
               };
        }

        /// <summary>
        /// Starts from the same seven entries as GetPredefinedProteinA280Types but builds separate
        /// instances, so the change below never affects that list.
        /// </summary>
        public static List<ProteinType> GetPrefinedProteinsLabelsTypes()
        {
            var types = new List<ProteinType>
               {
                   new ProteinType {Name = Strings.SelectType, Type = ProteinTypeEnum.None},
                   new ProteinType {Name = Strings.ProteinType1Abs, Type = ProteinTypeEnum.Protein1, Description = Strings.strDescriptionAbs },
                   new ProteinType {Name = Strings.ProteinTypeBSA, Type = ProteinTypeEnum.Bsa, Description = Strings.strDescriptionBSA},
                   new ProteinType {Name = Strings.ProteinTypeIgG, Type = ProteinTypeEnum.Igg, Description = Strings.strDescriptionIgG},
                   new ProteinType {Name = Strings.ProteinTypeLysozyme, Type = ProteinTypeEnum.Lysozyme, Description = Strings.strDescriptionLysozyme},
                   new ProteinType {Name = Strings.ProteinTypeEMW, Type = ProteinTypeEnum.OtherProtein, Description = Strings.strDescriptionMW, IsMolar = true},
                   new ProteinType {Name = Strings.ProteinTypeE, Type = ProteinTypeEnum.OtherProteinE1, Description = Strings.strDescriptionE, IsMolar = false}
               };

            // Epsilon1000 is set to zero on every entry, including the None placeholder.
            types.ForEach(p =>
            {
                p.Epsilon1000 = 0;
            });

            return types;
        }

        #endregion ProteinA280

        #region MicroArray

        /// <summary>
        /// Six entries. Only Oligo RNA is marked IsMolar true, and Custom Factor sets it false
        /// explicitly.
        /// </summary>
        public static List<MicroArrayType> GetPredefinedMicroArrayTypes()
        {
            return new List<MicroArrayType>
               {
                   new MicroArrayType {Name = "dsDNA", Type = MicroArrayTypeEnum.DsDNA},
                   new MicroArrayType {Name = "RNA", Type = MicroArrayTypeEnum.Rna},
                   new MicroArrayType {Name = "ssDNA", Type = MicroArrayTypeEnum.SsDNA},
                   new MicroArrayType {Name = "Oligo DNA", Type = MicroArrayTypeEnum.OligoDNA},
                   new MicroArrayType {Name = "Oligo RNA", Type = MicroArrayTypeEnum.OligoRNA, IsMolar = true},
                   new MicroArrayType {Name = "Custom Factor", Type = MicroArrayTypeEnum.CustomFactor, IsMolar = false}
               };
        }

        /// <summary>
        /// Turns an application or protein-type key into its localized display name. The main
        /// branches compare case-insensitively, and input that matches no branch leaves name at its
        /// initial value.
        /// </summary>
        public static string GetActualApplicationTypeName(string appType)
        {
            // Returning early here matters, because ToUpperInvariant below would throw on a null
            // reference.
            if (appType == null)
                return null;

            var name = "";

            // Both sides of each comparison are uppercased with the invariant culture. For
            // example, "dsdna", "DsDNA" and "DSDNA" all reach the first branch, and the result
            // does not vary with the current culture.
            appType = appType.ToUpperInvariant();

            if (appType == "dsDNA".ToUpperInvariant())
            {
                name = Strings.AppdsDNA;
            }
            else if (appType == "ssDNA".ToUpperInvariant())
            {
                name = Strings.AppssDNA;
            }
            else if (appType == "MicroArray".ToUpperInvariant())
            {
                name = Strings.AppMicroArray;
            }
            else if (appType == "RNA".ToUpperInvariant())
            {
                name = Strings.AppRNA;
            }
            else if (appType == "CustomNucleic".ToUpperInvariant())
            {
                name = Strings.AppCustomDNA;
            }
            else if (appType == "oRNA".ToUpperInvariant())
            {
                name = Strings.AppOligoRNA;
            }
            else if (appType == "oDNA".ToUpperInvariant())
            {
                name = Strings.AppOligoDNA;
            }            
            else if (appType == "ProteinA280".ToUpperInvariant())
            {
                name = Strings.AppProteinA280;
            }
            else if (appType == "Abs".ToUpperInvariant())
            {
                // Protein subtype keys such as Abs, Bsa and Lysozyme resolve to protein-type
                // display names rather than application names.
                name = Strings.ProteinType1Abs;
            }
            else if (appType == "Bsa".ToUpperInvariant())
            {
                name = Strings.ProteinTypeBSA;
            }
            else if (appType == "LgG".ToUpperInvariant())
            {
                name = Strings.ProteinTypeIgG;
            }
            else if (appType == "Lysozyme".ToUpperInvariant())
            {
                name = Strings.ProteinTypeLysozyme;
            }
            else if (appType == "OtherProteinEmw".ToUpperInvariant())
            {
                name = Strings.ProteinTypeEMW;
            }
            else if (appType == "OtherProteinE1".ToUpperInvariant())
            {
                name = Strings.ProteinTypeE;
            }
            else if (appType == "ProteinsAndLabels".ToUpperInvariant())
            {
                name = Strings.AppProteinsLabels;
            }
            else if (appType == "ProteinBCA".ToUpperInvariant())
            {
                name = Strings.AppProteinBCA;
            }
            else if (appType == "ProteinLowry".ToUpperInvariant())
            {
                name = Strings.AppProteinLowry;
            }
            else if (appType == "ProteinBradford".ToUpperInvariant())
            {
                name = Strings.AppProteinBradford;
            }
            else if (appType == "ProteinPierce660nm".ToUpperInvariant())
            {
                name = Strings.AppProteinPierce660;
            }
            else if (appType == "ProteinA205".ToUpperInvariant())
            {
                name = Strings.AppProteinA205;
            }
            else if (appType == "ProteinA205Method31".ToUpperInvariant())
            {
                name = Strings.A205Method31;
            }
            else if (appType == "ProteinA205MethodScopes".ToUpperInvariant())
            {
                name = Strings.A205MethodScopes;
            }
            else if (appType == "ProteinA205MethodOther".ToUpperInvariant())
            {
                name = Strings.A205MethodOther;
            }
            else if (appType == "Od600".ToUpperInvariant())
            {
                name = Strings.AppOD600;
            }
            else if (appType == "Diagnostics".ToUpperInvariant())
            {
                name = Strings.AppDiagnostics;
            }
            else if (appType == "DiagnosticsIntensityCheck".ToUpperInvariant())
            {
                name = Strings.AppIntensityCheck;
            }
            else if (appType == "DiagnosticsPV".ToUpperInvariant())
            {
                name = Strings.AppPerformanceVerification;
            }
            else if (appType == "DiagnosticsCamera".ToUpperInvariant())
            {
                name = Strings.AppPedestalImageChek;
            }
            else if (appType == "Customs".ToUpperInvariant())
            {
                name = Strings.CustomMethod;
            }
            else if (appType == "Chemometrics".ToUpperInvariant())
            {
                name = Strings.AppChemometricMethod;
            }
            else if (appType == "UVVis".ToUpperInvariant())
            {
                name = Strings.AppUVVis;
            }
            else if (appType == "Kinetics".ToUpperInvariant() || appType == "BasicKinetics".ToUpperInvariant())
            {
                // Two keys, Kinetics and BasicKinetics, share one display name.
                name = Strings.AppCustomKinetics;
            }
            else if (appType == "Microarray".ToUpperInvariant())
            {
                name = Strings.AppMicroArray;
            }
			else if (appType == "ProteinBCA")
			{
				name = Strings.AppProteinBCA;
			}
			else if (appType == "ProteinBradford")
			{
				name = Strings.AppProteinBradford;
			}
			else if (appType == "ProteinLowry")
			{
				name = Strings.AppProteinLowry;
			}
			else if (appType == "ProteinPierce660nm")
			{
				name = Strings.AppProteinPierce660;
			}

			// When the resolved name is null, the input is returned in its uppercased form, not in
			// the caller's original casing.
			return name == null ? appType : name;
        }


        #endregion

        /// <summary>
        /// Pairs a display label with its ProteinA205Type. The first pair is a None placeholder for
        /// "select a method".
        /// </summary>
        public static List<Tuple<string, ProteinA205Type>> GetPredefinedProteinA205Types()
        {
            return new List<Tuple<string, ProteinA205Type>>
               {
                   new Tuple<string, ProteinA205Type>(Strings.SelectMethod, ProteinA205Type.None),
                   new Tuple<string, ProteinA205Type>(Strings.A205Method31, ProteinA205Type.Scopes3To1),
                   new Tuple<string, ProteinA205Type>(Strings.A205MethodScopes, ProteinA205Type.ScopesNoSubtraction),
                   new Tuple<string, ProteinA205Type>(Strings.A205MethodOther, ProteinA205Type.Other)
               };
        }
        
        /// <summary>
        /// Four curve-fit choices in display order. There is no placeholder entry, so the first
        /// item is Interpolation.
        /// </summary>
        public static List<Tuple<string, ColorimetricsCurveType>> GetPredefinedColorimetricsCurveTypes()
        {
            return new List<Tuple<string, ColorimetricsCurveType>>
               {
                   new Tuple<string, ColorimetricsCurveType>(Strings.strInterpolation, ColorimetricsCurveType.Interpolation),
                   new Tuple<string, ColorimetricsCurveType>(Strings.strLinear, ColorimetricsCurveType.Linear),
                   new Tuple<string, ColorimetricsCurveType>(Strings.strSecondOrderPoly, ColorimetricsCurveType.SecondFit),
                   new Tuple<string, ColorimetricsCurveType>(Strings.strThirdOrderPoly, ColorimetricsCurveType.ThirdFit)
               };
        }

        /// <summary>
        /// Fifteen base columns, with OligoSequence included for every application. For dsDNA and
        /// RNA, Contaminants and Corrected are appended after MonitorWavelength, so unlike
        /// GetNucleicAcidDynamicColumns the wavelength column is not last there. Any other key,
        /// including null, gets just the base fifteen.
        /// </summary>
        public static List<DynamicColumn> GetMicroArrayDynamicColumns(string application)
        {
            var columns =
               new List<DynamicColumn>
               {
                  new DynamicColumn {HeaderText = Strings.A260, Order = -1,IsChecked = true,ColumnName = "A260"},
                  new DynamicColumn {HeaderText = Strings.A280, Order = -1,IsChecked = true,ColumnName = "A280"},
                  new DynamicColumn {HeaderText = Strings.A260A280, Order = -1,IsChecked = true,ColumnName = "260/280"},
                  new DynamicColumn {HeaderText = Strings.strMicroDye1, Order = -1, IsChecked = true, ColumnName = "dye1" },
                  new DynamicColumn {HeaderText = Strings.strDye1Conc, Order = -1, IsChecked = true, ColumnName = "Dye1Concentration" },
                  new DynamicColumn {HeaderText = Strings.strDye1Abs, Order = -1, IsChecked = false, ColumnName = "Dye1Absorbance" },
                  new DynamicColumn {HeaderText = Strings.strMicroDye2, Order = -1, IsChecked = true, ColumnName = "dye2" },
                  new DynamicColumn {HeaderText = Strings.strDye2Conc, Order = -1, IsChecked = true, ColumnName = "Dye2Concentration" },
                  new DynamicColumn {HeaderText = Strings.strDye2Abs, Order = -1, IsChecked = false, ColumnName = "Dye2Absorbance" },
                  new DynamicColumn {HeaderText = Strings.NucleicAcidFactor, Order = -1,IsChecked = true,ColumnName = "Nucleic AcidFactor"},
                  new DynamicColumn {HeaderText = Strings.OligoSequence, Order = -1, IsChecked = false, ColumnName = "OligoSequence"},
                  new DynamicColumn {HeaderText = Strings.strAnalysisCorrection, Order = -1,IsChecked = false,ColumnName = "AnalysisCorrection"},
                  new DynamicColumn {HeaderText = Strings.Location, Order = -1,IsChecked = false,ColumnName = "Location"},
                  new DynamicColumn()
                     {HeaderText = Strings.UvVisMeasureView_PathlengthUsed, Order = -1, IsChecked = false, ColumnName = "PathLength"},
                  new DynamicColumn { HeaderText = Strings.MonitorWavelength, Order = -1, IsChecked = false, ColumnName = "MonitorWavelength" }
               };

            if (application == "dsDNA" || application == "RNA")
            {
                columns.AddRange(new List<DynamicColumn>
                {
                    new DynamicColumn() {HeaderText = Strings.Contaminant, Order = -1, IsChecked = false, ColumnName = "Contaminants"},
                   new DynamicColumn {HeaderText = Strings.Corrected, Order = -1, IsChecked = false, ColumnName = "Corrected"}
                });
            }

            return columns;
        }

        /// <summary>
        /// Fixed list of seventeen columns with no application-specific branches. Both dyes' name
        /// and concentration columns start checked, while their absorbance columns do not.
        /// </summary>
        public static List<DynamicColumn> GetProteinsAndLabelsDynamicColumns()
        {
            var columns =
              new List<DynamicColumn>
              {
                  new DynamicColumn {HeaderText = Strings.A280, Order = -1,IsChecked = true,ColumnName = "A280"},
                  new DynamicColumn {HeaderText = Strings.A260A280, Order = -1,IsChecked = true,ColumnName = "260/280"},
                  new DynamicColumn {HeaderText = Strings.strMicroDye1, Order = -1, IsChecked = true, ColumnName = "dye1" },
                  new DynamicColumn {HeaderText = Strings.strDye1Conc, Order = -1, IsChecked = true, ColumnName = "Dye1Concentration" },
                  new DynamicColumn {HeaderText = Strings.strDye1Abs, Order = -1, IsChecked = false, ColumnName = "Dye1Absorbance" },
                  new DynamicColumn {HeaderText = Strings.strMicroDye2, Order = -1, IsChecked = true, ColumnName = "dye2" },
                  new DynamicColumn {HeaderText = Strings.strDye2Conc, Order = -1, IsChecked = true, ColumnName = "Dye2Concentration" },
                  new DynamicColumn {HeaderText = Strings.strDye2Abs, Order = -1, IsChecked = false, ColumnName = "Dye2Absorbance" },
                  new DynamicColumn {HeaderText = Strings.ProteinType, Order = -1,IsChecked = true,ColumnName = "ProteinType"},
                  new DynamicColumn {HeaderText = Strings.strAnalysisCorrection, Order = -1,IsChecked = false,ColumnName = "AnalysisCorrection"},
                  new DynamicColumn {HeaderText = Strings.Location, Order = -1,IsChecked = false,ColumnName = "Location"},
                  new DynamicColumn()
                  {HeaderText = Strings.UvVisMeasureView_PathlengthUsed, Order = -1, IsChecked = false, ColumnName = "PathLength"},
                  new DynamicColumn {HeaderText = Strings.ExtCoeff, Order = -1, IsChecked = false, ColumnName = "ExtCoeff"},
                  new DynamicColumn {HeaderText = Strings.strE1000, Order = -1, IsChecked = false, ColumnName = "E1000"},
                  new DynamicColumn {HeaderText = Strings.strMW, Order = -1, IsChecked = false, ColumnName = "MW"},
                  new DynamicColumn {HeaderText = Strings.strSlopingDyeCorrection, Order = -1, IsChecked = false, ColumnName = "SlopingDyeCorrection"},
                  new DynamicColumn { HeaderText = Strings.MonitorWavelength, Order = -1, IsChecked = false, ColumnName = "MonitorWavelength" }
              };

            return columns;
        }

		/// <summary>
		/// get the specific wavelength for each colorimetrics end point type
		/// </summary>
		/// <param name="appType"></param>
		/// <returns></returns>
		public static string GetColorimetricsProteinWavelength(string appType)
		{
			string value;

			// The switch is case-sensitive. Null or an unknown key reaches the default and gets
			// the same A562 label as ProteinBCA.
			switch (appType)
			{
				case "ProteinBCA":
					value = Strings.strA562;
					break;
				case "ProteinBradford":
					value = Strings.strA595;
					break;
				case "ProteinPierce660nm":
					value = Strings.strA660;
					break;
				case "ProteinLowry":
					value = Strings.strA650;
					break;
				default:
					value = Strings.strA562;
					break;
			}

			return value;
		}

		/// <summary>
		/// create columns for colorimetrics end point based on type of colorimetrics selected (BCA, brandford, etc)
		/// </summary>
		/// <param name="appType"></param>
		/// <returns></returns>
		public static List<DynamicColumn> GetColorimetricsDynamicColumns(string appType)
		{
			// Base positions: 0 Date, 1 Baseline, 2 Location, 3 MonitorWavelength, 4 Equation.
			// None of them start checked.
			var columns =
			   new List<DynamicColumn>
			   {
				   new DynamicColumn { HeaderText = Strings.strDate, Order = -1, IsChecked = false, ColumnName = "Date" },
				   new DynamicColumn {HeaderText = Strings.BaselineCorrection, Order = -1,IsChecked = false,ColumnName = "Baseline"},
				   new DynamicColumn {HeaderText = Strings.Location, Order = -1,IsChecked = false,ColumnName = "Location"},
				   new DynamicColumn {HeaderText = Strings.MonitorWavelength, Order = -1, IsChecked = false, ColumnName = "MonitorWavelength"},
				   new DynamicColumn {HeaderText = Strings.strEquation, Order = -1, IsChecked = false, ColumnName = "Equation"}

			   };

			// BCA inserts its checked absorbance column at 1, between Date and Baseline. Bradford,
			// Pierce 660 and Lowry insert at 2, between Baseline and Location, so Baseline's
			// position differs by method.
			if (appType == "ProteinBCA")
			{
				columns.Insert(1, new DynamicColumn { HeaderText = Strings.strA562, Order = -1, IsChecked = true, ColumnName = "A562" });
			}
			else if (appType == "ProteinBradford")
			{
				columns.Insert(2, new DynamicColumn { HeaderText = Strings.strA595, Order = -1, IsChecked = true, ColumnName = "A595" });
			}
			else if (appType == "ProteinPierce660nm")
			{
				columns.Insert(2, new DynamicColumn { HeaderText = Strings.strA660, Order = -1, IsChecked = true, ColumnName = "A660" });
			}
			else if (appType == "ProteinLowry")
			{
				columns.Insert(2, new DynamicColumn { HeaderText = Strings.strA650, Order = -1, IsChecked = true, ColumnName = "A650" });
			}

			// A key matching none of the four methods, or null, returns the five base columns with
			// no absorbance column.
			return columns;
		}
	}
}
