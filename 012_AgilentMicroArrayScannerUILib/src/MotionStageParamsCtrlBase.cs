/*
 * Keeps editable working copies of a motion stage's PID, home PID and trajectory parameters,
 * reports whether they differ from the stage, and writes them back on request. Derived controls
 * connect their inputs to the copies through the BindParamItems, LoadParamItems and
 * EnableParamItems hooks. Once ReadTrajectoryParams has run, trajectory values are held multiplied
 * by 1000; the trajectory change checks and Update methods assume that scale and divide by 1000 on
 * the way back. A read-only control reports no changes.
 */
using System.Windows;
using System.Windows.Controls;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;


namespace Agilent.MicroArrayScanner.UILib
{
    #region PIDTrajectorySumParamsCtrl
    public class MotionStageParamsCtrlBase : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The stage being edited. Only the stage constructor sets it, and the change checks,
        /// ReadTrajectoryParams and every Update method read it.
        /// </summary>
        private MotionStage m_MotionStage;
        /// <summary>
        /// Working objects that the derived control binds to. They are compared against, and copied
        /// into, the stage's own parameter objects.
        /// </summary>
        private PIDParamsClass m_PIDs;
        private TrajectoryParamsClass m_Trajectory;
        private PIDParamsClass m_HomePIDs;
        private TrajectoryParamsClass m_TrajectoryHome;

        public bool IsReadOnly { get; set; }
        public PIDParamsClass PIDParams
        {
            get
            {
                return m_PIDs;
            }
        }

        public PIDParamsClass PIDHomeParams
        {
            get
            {
                return m_HomePIDs;
            }
        }

        public TrajectoryParamsClass TrajectoryParams
        {
            get
            {
                return m_Trajectory;
            }
        }

        public TrajectoryParamsClass TrajectoryHomeParams
        {
            get
            {
                return m_TrajectoryHome;
            }
        }

        /// <summary>
        /// Leaves the stage and every working object null, so each parameter property returns null.
        /// </summary>
        public MotionStageParamsCtrlBase()
        {
        }

        public MotionStageParamsCtrlBase(MotionStage stage, bool ReadOnly)
        {
            m_MotionStage = stage;

            this.IsReadOnly = ReadOnly;
            // With a null stage, only IsReadOnly is set and all four working objects stay null.
            if (stage != null)
            {
                m_PIDs = m_MotionStage.PIDParams.ShallowCopy();
                m_HomePIDs = m_MotionStage.PIDHomeParams.ShallowCopy();

                // The trajectory copies start in the stage's own units. ReadTrajectoryParams must
                // run before the trajectory change checks, which expect values scaled by 1000.
                m_Trajectory = m_MotionStage.TrajectoryParams.ShallowCopy();
                m_TrajectoryHome = m_MotionStage.TrajectoryHomeParams.ShallowCopy();
            }
        }

        /// <summary>
        /// Stores the given objects directly as the working objects, without copying, so edits
        /// through the bindings change the caller's own objects. m_MotionStage stays null here, yet
        /// ReadTrajectoryParams, the Update methods and, when not read-only, the change checks all
        /// read it.
        /// </summary>
        public MotionStageParamsCtrlBase(bool ReadOnly, PIDParamsClass PIDs, TrajectoryParamsClass Trajectory, TrajectoryParamsClass TrajectoryHome, PIDParamsClass HomePIDs, GeneralParamsClass General)
        {
            m_PIDs = PIDs;
            m_Trajectory = Trajectory;
            m_TrajectoryHome = TrajectoryHome;
            m_HomePIDs = HomePIDs;
            this.IsReadOnly = ReadOnly;
        }
        #region IParamsValid Members

        /// <summary>
        /// Returns false when read-only, before the stage is touched. Otherwise it compares all
        /// eight PID fields with the stage's current values, and any single difference gives true;
        /// for example, changing only KI gives true.
        /// </summary>
        public bool IsPIDParamsChanged()
        {
            if (IsReadOnly)
            {
                return false;
            }

            if (  m_PIDs.KP != m_MotionStage.PIDParams.KP
               || m_PIDs.KD != m_MotionStage.PIDParams.KD
               || m_PIDs.KI != m_MotionStage.PIDParams.KI
               || m_PIDs.KILimit != m_MotionStage.PIDParams.KILimit
               || m_PIDs.C != m_MotionStage.PIDParams.C
               || m_PIDs.VF != m_MotionStage.PIDParams.VF
               || m_PIDs.AF != m_MotionStage.PIDParams.AF
               || m_PIDs.DACLimit != m_MotionStage.PIDParams.DACLimit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as IsPIDParamsChanged, but the home PID set covers only KP, KD and DACLimit.
        /// </summary>
        public bool IsPIDHomeParamsChanged()
        {
            if (IsReadOnly)
            {
                return false;
            }

            if (m_HomePIDs.KP != m_MotionStage.PIDHomeParams.KP
                || m_HomePIDs.KD != m_MotionStage.PIDHomeParams.KD
                || m_HomePIDs.DACLimit != m_MotionStage.PIDHomeParams.DACLimit)
            {
                return true;
            }
            return false;
        }

        public bool IsTrajectoryParamsChanged()
        {
            if (IsReadOnly)
            {
                return false;
            }

            // The working trajectory values are held multiplied by 1000 once ReadTrajectoryParams
            // has run, so the stage values are scaled the same way before comparing.
            if (  m_Trajectory.MaxVelocity != m_MotionStage.TrajectoryParams.MaxVelocity * 1000
               || m_Trajectory.MaxAcceleration != m_MotionStage.TrajectoryParams.MaxAcceleration * 1000
               || m_Trajectory.MaxJerk != m_MotionStage.TrajectoryParams.MaxJerk * 1000)
            {
                return true;
            }
            return false;
        }

        public bool IsTrajectoryHomeParamsChanged()
        {
            if (IsReadOnly)
            {
                return false;
            }

            // Compares only acceleration and velocity, on the same ×1000 scale: a stage
            // MaxVelocity of 3 with a working value of 3000 counts as unchanged.
            if (  m_TrajectoryHome.MaxAcceleration != m_MotionStage.TrajectoryHomeParams.MaxAcceleration * 1000
               || m_TrajectoryHome.MaxVelocity != m_MotionStage.TrajectoryHomeParams.MaxVelocity * 1000
               )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// General parameters are never compared, so this always returns false, in line with
        /// UpdateGeneralParams, which writes nothing.
        /// </summary>
        public bool IsGeneralParamsChanged()
        {
            return false;
        }

        #endregion
        

        #region Update the values to the motion stage object

        /// <summary>
        /// Since the binging of controls to the parameter data is two-way, the parameter data are synced automatically/
        /// </summary>
        protected void ReadTrajectoryParams()
        {
            // The PID fields hold shallow copies of the stage's objects, so edits through the
            // bindings stay local until an Update method is called. The boxes are bound again to
            // the new copies.
            m_PIDs = m_MotionStage.PIDParams.ShallowCopy();
            // The PID objects are replaced rather than edited in place. BindParamItems must run
            // right after, or the bindings would still point at the old objects.
            m_HomePIDs = m_MotionStage.PIDHomeParams.ShallowCopy();
            BindParamItems();

            // The trajectory objects are kept and overwritten in place, scaled by 1000: a stage
            // MaxAcceleration of 1.5 becomes 1500. The home copy gets only velocity and
            // acceleration.
            m_Trajectory.MaxVelocity = m_MotionStage.TrajectoryParams.MaxVelocity * 1000;
            m_Trajectory.MaxAcceleration = m_MotionStage.TrajectoryParams.MaxAcceleration * 1000;
            m_Trajectory.MaxJerk = m_MotionStage.TrajectoryParams.MaxJerk * 1000;

            m_TrajectoryHome.MaxVelocity = m_MotionStage.TrajectoryHomeParams.MaxVelocity * 1000;
            m_TrajectoryHome.MaxAcceleration = m_MotionStage.TrajectoryHomeParams.MaxAcceleration * 1000;

        }

        /// <summary>
        /// Copies all eight PID values to the stage without scaling and always returns true. No
        /// range check happens here.
        /// </summary>
        public bool UpdatePIDParams()
        {
            m_MotionStage.PIDParams.KP = m_PIDs.KP;
            m_MotionStage.PIDParams.KD = m_PIDs.KD;
            m_MotionStage.PIDParams.KI = m_PIDs.KI;
            m_MotionStage.PIDParams.KILimit = m_PIDs.KILimit;
            m_MotionStage.PIDParams.C = m_PIDs.C;
            m_MotionStage.PIDParams.DACLimit = m_PIDs.DACLimit;
            m_MotionStage.PIDParams.AF = m_PIDs.AF;
            m_MotionStage.PIDParams.VF = m_PIDs.VF;

            return true;
        }

        /// <summary>
        /// Copies only the three home PID values (KP, KD, DACLimit) and always returns true.
        /// </summary>
        public bool UpdatePIDHomeParams()
        {
            m_MotionStage.PIDHomeParams.KP = m_HomePIDs.KP;
            m_MotionStage.PIDHomeParams.KD = m_HomePIDs.KD;
            m_MotionStage.PIDHomeParams.DACLimit = m_HomePIDs.DACLimit;
            return true;
        }

        /// <summary>
        /// Client should ensure trajectory params are valide before calling this
        /// Read the value of trajectory parameter in client side, should be identical to the auto gen less than, greater than, equal to
        /// </summary>
        /// <returns></returns>
        public bool UpdateTrajectoryParams()
        {
            // Reverses the ×1000 scaling from ReadTrajectoryParams: a working MaxVelocity of 500
            // is stored on the stage as 0.5.
            m_MotionStage.TrajectoryParams.MaxVelocity = m_Trajectory.MaxVelocity / 1000;
            m_MotionStage.TrajectoryParams.MaxAcceleration = m_Trajectory.MaxAcceleration / 1000;
            m_MotionStage.TrajectoryParams.MaxJerk = m_Trajectory.MaxJerk / 1000;            
            
            return true;
        }

        public bool UpdateTrajectoryHomeParams()
        {
            // Same reverse scaling for the home acceleration and velocity; there is no home jerk
            // to write.
            m_MotionStage.TrajectoryHomeParams.MaxAcceleration = m_TrajectoryHome.MaxAcceleration / 1000;
            m_MotionStage.TrajectoryHomeParams.MaxVelocity = m_TrajectoryHome.MaxVelocity / 1000;
            return true;
        }

        /// <summary>
        /// Writes nothing and always returns true.
        /// </summary>
        public bool UpdateGeneralParams()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// The hooks do nothing here; a derived control overrides them with its own input boxes.
        /// </summary>
        protected virtual void EnableParamItems(bool Enable)
        {
        }

        /// <summary>
        /// Load  Paramron Items
        /// </summary>
        protected virtual void LoadParamItems()
        {
        }

        /// <summary>
        /// ReadTrajectoryParams calls this after replacing the PID objects, so an override must
        /// bind through the properties to whichever objects are current, not to saved references.
        /// </summary>
        protected virtual void BindParamItems()
        {
        }
    }
    #endregion    
}
