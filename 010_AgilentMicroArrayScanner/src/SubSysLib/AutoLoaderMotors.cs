/*
 * Abstract base for an autoloader motor subsystem. It owns four parameter objects that callers
 * reach through read-only properties, a protected position table keyed by integer byte code, and
 * abstract motion, calibration and position operations that each derived motor implements.
 * GetClass is sealed, so every derived motor reports the SSCAutoLoader subsystem class.
 */
using Agilent.MicroArrayScanner.UtilLib;
using System.Collections.Generic;
using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.SubSysLib
{
  public abstract class AutoLoaderMotors : SubSystem
  {
    /// <summary>
    /// Each is created once, and the properties below hand out that same object, so callers edit it
    /// in place.
    /// </summary>
    private TrajectoryParamsClass m_TrajectoryParams = new TrajectoryParamsClass();
    private TrajectoryParamsClass m_TrajectoryHomeParams = new TrajectoryParamsClass();
    private MoveParamsClass m_MoveParams = new MoveParamsClass();
    private GeneralParamsClass m_GeneralParams = new GeneralParamsClass();

    public TrajectoryParamsClass TrajectoryParams { get { return m_TrajectoryParams; } }
    public TrajectoryParamsClass TrajectoryHomeParams { get { return m_TrajectoryHomeParams; } }
    public MoveParamsClass MoveParams { get { return m_MoveParams; } }
    public GeneralParamsClass GeneralParams { get { return m_GeneralParams; } }

    /// <summary>
    /// Protected so derived classes can use it; its int keys match the byteCode parameter of
    /// Position and SetPosition.
    /// </summary>
    protected Dictionary<int, double> m_Positions = new Dictionary<int, double>();

    public abstract void SetGeneralParams();
    public abstract void SetTrajectoryParams();
    public abstract void SetTrajectoryHomeParams();
    public abstract void SetMoveParams();
    protected abstract void Move();
    public abstract void Move(double targetPosition);
    public abstract void MoveRelative(double distance);
    public abstract void Home();
    public abstract void Hold();
    public abstract void OpenLoop();
    public abstract void Uninitialize();
    public abstract double Position(int byteCode);
    public abstract void CalibratePositions();
    public abstract void SetPosition(int byteCode, double position);

    protected sealed override Lexicon.SSC GetClass() { return Lexicon.SSC.SSCAutoLoader; }
  }
}
