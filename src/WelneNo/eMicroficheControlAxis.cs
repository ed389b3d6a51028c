/*
 * Selects one of three axes, x, y or z, for microfiche control.
 */
namespace WelneNo
{
	public enum eMicroficheControlAxis { x, y, z }
}
