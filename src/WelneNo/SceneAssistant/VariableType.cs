namespace WelneNo.SceneAssistant
{
	/// <summary>
	/// The type of the value a ControlledParameterValue holds.
	/// </summary>
	public enum VariableType { Int, Float, Bool, String, Vector2, Vector3, Vector4, Quaternion, Color, GameObject, Object }
}
