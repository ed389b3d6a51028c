namespace WelneNo
{
	/// <summary>
	/// Carries an action through FMOD's user data to the static callbacks, which cast mono back.
	/// </summary>
	public class InfoTransporter
	{
		public object mono;
	}
}
