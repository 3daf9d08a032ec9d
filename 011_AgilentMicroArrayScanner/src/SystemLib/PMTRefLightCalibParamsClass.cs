/*
 * Holds the setup, per-step measurement results and progress state of a PMT reference-light
 * calibration. The constructor allocates every list once and then calls Init, which clamps the
 * repeat and step counts, rebuilds evenly spaced intensity levels from 0 to 1, stores the output
 * folder and finishes with Reset. Reset clears all result lists and sets the index and set-point
 * fields to out-of-range markers. Only CalibStatusInfo and CalibProgress raise PropertyChanged,
 * and only when their stored value changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public class PMTRefLightCalibParamsClass : INotifyPropertyChanged
    {
        #region PMT Reference Light parameters

        // setup
        public int NumMeasuringRepeats { get; set; } // number of measuring repeats for each ref level    
        // History data - holding results of RR iterations
        public List<double> RefLightIntensityLevels { get; set; } // in range 0 - 1 of max intensity
        public string OutputFolder { get; set; }

        /// <summary>
        /// Reset sets int.MaxValue, above any valid index of RefLightIntensityLevels, which holds
        /// at most 51 entries.
        /// </summary>
        public int MaxSignalExceeded_IntensityLevelIdx { get; set; } // initial value int.MaxValue

        public double HiLoPMTOutputRatio { get; set; }
        /// <summary>
        /// Reset sets -1, which is never a valid list index.
        /// </summary>
        public int SelectedkneePointIdx { get; set; }
        public double SelectedIntensitySetPt { get; set; }
        public double PMTOutputAtSelSetPtRed { get; set; }
        public double PMTOutputAtSelSetPtGreen { get; set; }
        public List<List<double>> MeanRedHighSteps { get; set; }
        public List<List<double>> MeanRedLowSteps { get; set; }
        public List<List<double>> MeanGrnHighSteps { get; set; }
        public List<List<double>> MeanGrnLowSteps { get; set; }
        public List<double> MeanRedHighStepAve { get; set; }
        public List<double> MeanRedLowStepAve { get; set; }
        public List<double> MeanGrnHighStepAve { get; set; }
        public List<double> MeanGrnLowStepAve { get; set; }

        private string m_CalibStatusInfo;
        public string CalibStatusInfo
        {
            get { return m_CalibStatusInfo; }
            set
            {
                if (m_CalibStatusInfo != value)
                {
                    m_CalibStatusInfo = value;
                    OnPropertyChanged("CalibStatusInfo");
                }
            }
        }
        
        private uint m_CalibProgress;
        public uint CalibProgress
        {
            get { return m_CalibProgress; }
            set
            {
                // The comparison uses the unclamped value: if 100 is stored, setting 150 still
                // passes this check, stores 100 again and raises PropertyChanged a second time.
                if (m_CalibProgress != value)
                {
                    m_CalibProgress = value;
                    if (m_CalibProgress > 100)
                    {
                        m_CalibProgress = 100;
                    }
                    OnPropertyChanged("CalibProgress");
                }
            }
        }
        #endregion

        /// <summary>
        /// The lists are created here, before Init, because Init and Reset call Clear on them and
        /// would throw on null lists.
        /// </summary>
        public PMTRefLightCalibParamsClass(int dataRepeats, int intensitySteps, string outputDir)
        {
            RefLightIntensityLevels = new List<double>();
            MeanRedHighSteps = new List<List<double>>();
            MeanRedLowSteps = new List<List<double>>();
            MeanGrnHighSteps = new List<List<double>>();
            MeanGrnLowSteps = new List<List<double>>();
            MeanRedHighStepAve = new List<double>();
            MeanRedLowStepAve = new List<double>();
            MeanGrnHighStepAve = new List<double>();
            MeanGrnLowStepAve = new List<double>();
            Init(dataRepeats, intensitySteps, outputDir);
        }

        public void Init(int dataRepeats, int intensitySteps, string outputDir)
        {
            NumMeasuringRepeats = dataRepeats;
            // Repeats are kept within 1 to 30; 0 becomes 1 and 40 becomes 30.
            if (NumMeasuringRepeats < 1)
            {
                NumMeasuringRepeats = 1;
            }
            else if (NumMeasuringRepeats > 30)
            {
                NumMeasuringRepeats = 30;
            }
            // Steps are kept within 10 to 50, so the level list always has 11 to 51 entries.
            if (intensitySteps < 10)
            {
                intensitySteps = 10;
            }
            else if (intensitySteps > 50)
            {
                intensitySteps = 50;
            }
            RefLightIntensityLevels.Clear();
            // The bound is inclusive, so both 0 and 1 are present; for example, 10 steps gives 0,
            // 0.1, 0.2 … 1.0, which is 11 levels.
            for (int i = 0; i <= intensitySteps; i++)
            {
                RefLightIntensityLevels.Add(i * (1 / (double)intensitySteps));
            }
            OutputFolder = outputDir;
            // Reset runs last, so calling Init again also discards the results from any earlier
            // run.
            Reset();
        }

        public void Reset()
        {
            SelectedkneePointIdx = -1;
            SelectedIntensitySetPt = -1;
            MaxSignalExceeded_IntensityLevelIdx = int.MaxValue;
            HiLoPMTOutputRatio = 0;
            MeanRedHighSteps.Clear();
            MeanRedLowSteps.Clear();
            MeanGrnHighSteps.Clear();
            MeanGrnLowSteps.Clear();
            MeanRedHighStepAve.Clear();
            MeanRedLowStepAve.Clear();
            MeanGrnHighStepAve.Clear();
            MeanGrnLowStepAve.Clear();
            // These assignments go through the notifying setters, so Reset can raise
            // PropertyChanged for status and progress.
            CalibStatusInfo = "n/a";
            CalibProgress = 0;
            PMTOutputAtSelSetPtRed = 0;
            PMTOutputAtSelSetPtGreen = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
