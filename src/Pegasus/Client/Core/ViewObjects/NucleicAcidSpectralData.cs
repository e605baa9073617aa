/*
 * Holds what the client shows of a nucleic acid measurement: oligo sequence, species, averaged
 * concentration and absorbances, factor, results and alerts. It is the only one of these view
 * classes that implements INotifyPropertyChanged, and Species is its only property that raises
 * PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;

namespace Pegasus.Client.Core.ViewObjects
{
    public class NucleicAcidSpectralData : SpectralDataInfo, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string OligoSequence { get; set; }

        /// <summary>
        /// The species as stored in the workflow arguments.
        /// </summary>
        public string SpeciesSetting { get; set; }

        /// <summary>
        /// The species shown, for instance in a chart title; setting it notifies bound views.
        /// </summary>
        public string Species
        {
            // Species has no field of its own; it reads and writes SpeciesSetting, so both names
            // always give the same value.
            get { return SpeciesSetting; }
            set
            {
                // Setting SpeciesSetting directly changes Species without an event, so a bound
                // view refreshes only when the value goes through Species.
                SpeciesSetting = value;
                // The event fires on every set, even when the value is unchanged; the
                // null-conditional call skips it when no view has subscribed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Species)));
            }
        }

        public Dictionary<string, object> QuantResultList { get; set; }

        public double AvgConc { get; set; }

        public NucleicAcidUnitsEnum ConcUnit { get; set; }

        public double AvgA260280 { get; set; }

        public double AvgA260230 { get; set; }

        public double AvgA260 { get; set; }

        public double AvgA280 { get; set; }

        public double Factor { get; set; }

        public List<AnalysisAlertMetaData> AlertMetaDataList { get; set; }
    }
}
