/*
 * Holds velocity, acceleration and jerk limits, and each setter stores its value and then raises
 * PropertyChanged with the property's name, even when the value is unchanged.
 */
using System.ComponentModel;


namespace Agilent.MicroArrayScanner.UtilLib
{
	public class TrajectoryParamsClass : INotifyPropertyChanged
	{
		public double MaxVelocity
		{
			get
			{
				return m_MaxVelocity;
			}
			set
			{
				m_MaxVelocity = value;
				OnPropertyChanged("MaxVelocity");
			}
		}

		public double MaxAcceleration
		{
			get
			{
				return m_MaxAcceleration;
			}
			set
			{
				m_MaxAcceleration = value;
				OnPropertyChanged("MaxAcceleration");
			}
		}

		public double MaxJerk
		{
			get
			{
				return m_MaxJerk;
			}
			set
			{
				m_MaxJerk = value;
				OnPropertyChanged("MaxJerk");
			}
		}

		public TrajectoryParamsClass ShallowCopy()
		{
			// MemberwiseClone also copies the event's delegate, so the copy starts with the
			// original's PropertyChanged subscribers.
			return (TrajectoryParamsClass)this.MemberwiseClone();
		}

		double m_MaxVelocity;
		double m_MaxAcceleration;
		double m_MaxJerk;

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			// Reading the event into a local first keeps an unsubscribe between the null check and
			// the call from causing a null invoke.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		public override string ToString()
		{
			return Utils.ParameterObjectToString(this);
		}
	}
}
