using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using SSC     = Agilent.MicroArrayScanner.UtilLib.Lexicon.SSC;
using System.Collections.Generic;


namespace Agilent.MicroArrayScanner.SubSysLib
{
  /// <summary>
  /// Abstract class representing a motion stage
  /// </summary>
  public abstract class MotionStage : SubSystem
  {
    # region Generic Params...They may or may not have concrete use in specific concrete class
    /// <summary>
    /// Parameter objects are created once and exposed through read-only properties, so callers
    /// change their contents in place and then call the matching Set method to send them.
    /// </summary>
    private PIDParamsClass m_PIDParams = new PIDParamsClass();
    private PIDParamsClass m_PIDHomeParams = new PIDParamsClass();
    private TrajectoryParamsClass m_TrajectoryParams = new TrajectoryParamsClass();
    private TrajectoryParamsClass m_TrajectoryHomeParams = new TrajectoryParamsClass();
    private MoveParamsClass m_MoveParams = new MoveParamsClass();
    private GeneralParamsClass m_GeneralParams = new GeneralParamsClass();

    public PIDParamsClass PIDParams
    {
      get { return m_PIDParams; }
    }

    public PIDParamsClass PIDHomeParams
    {
      get { return m_PIDHomeParams; }
    }

    public TrajectoryParamsClass TrajectoryParams
    {
      get { return m_TrajectoryParams; }
    }

    public TrajectoryParamsClass TrajectoryHomeParams
    {
      get { return m_TrajectoryHomeParams; }
    }

    public MoveParamsClass MoveParams
    {
      get { return m_MoveParams; }
    }

    public GeneralParamsClass GeneralParams
    {
      get { return m_GeneralParams; }
    }

    ///<summary>
    /// Stores as a name internal representation positions, for example stage
    /// centerPosition with value
    /// Axis should be passed in as a parameter or instance variable
    /// </summary>
    protected Dictionary<int, double> m_Positions = new Dictionary<int, double>();
    #endregion

    /// <summary>
    /// Gets the ObjectClass of the derived object
    /// </summary>
    /// <returns></returns>
    protected sealed override SSC GetClass()
    {
      return SSC.SSCMotor;
    }

    /// <summary>
    /// This function configures this instance parameter set that are need for
    /// trajextory move
    /// </summary>
    /// <param name="cfg"></param>
    public abstract void ConfigureTrajectoryParams(Config cfg);

    /// <summary>
    /// This function configures this instance parameter set that are need for
    /// trajextory home move
    /// </summary>
    /// <param name="cfg"></param>
    public abstract void ConfigureTrajectoryHomeParams(Config cfg);

    /// <summary>
    /// This function takes the General params from the instance member and send it to
    /// the control electronics.
    /// </summary>
    public abstract void SetGeneralParams();

    /// <summary>
    /// This function takes the PID params from the instance member and send it to
    /// the control electronics.
    /// </summary>
    public abstract void SetPIDParams();

    /// <summary>
    /// This function takes the Home PID params from the instance member and send it to
    /// the control electronics.
    /// </summary>
    public abstract void SetPIDHomeParams();

    /// <summary>
    /// This function takes the Traj params from the instance member and send it to
    /// the control electronics.
    /// </summary>
    public abstract void SetTrajectoryParams();

    /// <summary>
    /// This function takes the Traj Home params from the instance member and send it to
    /// the control electronics.
    /// </summary>
    public abstract void SetTrajectoryHomeParams();

    /// <summary>
    /// This function takes the Move params from the instance member and send it to
    /// the control electronics.
    /// </summary>
    public abstract void SetMoveParams();

    /// <summary>
    /// This function simply moves the stage to the distance specified using
    /// the parameters already loaded to the system
    /// Run clean-wait version (this is a synchroneus method!)
    /// </summary>
    public abstract void Move();

    /// <summary>
    /// Moves to an absolute target position.
    /// </summary>
    public abstract void Move(double targetPosition);

    /// <summary>
    /// Moves by a distance relative to the current position.
    /// </summary>
    public abstract void MoveRelative(double distance);
    /// <summary>
    /// This function does not move the stage.  This method only configures
    /// Microstep.
    /// </summary>
    public abstract void BeginScan();

    /// <summary>
    /// Puts the stage in the home position using correction data
    /// downloaded to the scanner's flash
    /// </summary>
    public abstract void Home();


    /// <summary>
    /// Puts the stage in the hold position
    /// </summary>
    public abstract void Hold();

    /// <summary>
    /// Puts the stage in the OpenLoop position
    /// </summary>
    public abstract void OpenLoop();

    /// <summary>
    /// Makes stage Uninitialized
    /// </summary>
    public abstract void Uninitialize();

    /// <summary>
    /// Reads a stored position from m_Positions by its integer code.
    /// </summary>
    public abstract double Position(int byteCode);

    /// <summary>
    /// Stores a position under the given integer code.
    /// </summary>
    public abstract void SetPosition(int byteCode, double position);
  }
}
