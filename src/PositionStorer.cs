/*
 * Keeps local position and Euler rotation snapshots for one object, go, and copies a chosen
 * snapshot from the scene or back onto it by list index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class PositionStorer : MonoBehaviour
{
	public List<PositionAndRotation> positions;
	public GameObject go;
	
	/// <summary>
	/// Overwrites an existing entry in place; the index must already exist in positions, or the
	/// list indexer throws.
	/// </summary>
	public void getTransformFromScene(int transformArrayIndex) {
		positions[transformArrayIndex].setPosition(go.transform.localPosition);
		positions[transformArrayIndex].setRotation(go.transform.localRotation.eulerAngles);
	}

	public void setTransformToScene(int transformArrayIndex) {
		go.transform.localPosition = positions[transformArrayIndex].position;
		// Rotation is kept as Euler degrees and rebuilt with Quaternion.Euler, so the same
		// orientation may come back as a different angle triple.
		go.transform.localRotation = Quaternion.Euler(positions[transformArrayIndex].rotation);
	}
		
	public void addTransform (PositionAndRotation t) {
		positions.Add (t);
	}
	
	public void deleteTransform (PositionAndRotation t) {
		// Removes the first entry that is this same instance; a separate entry with equal values
		// does not match.
		positions.Remove (t);
	}
	
	[System.Serializable]
	public class PositionAndRotation
	{
		public Vector3 position;
		public Vector3 rotation;
		
		// Constructor
		public PositionAndRotation (Vector3 position, Vector3 rotation) {
			this.position = position;
			this.rotation = rotation;
		}
		
		public void setPosition(Vector3 position) {
			this.position.x = position.x;
			this.position.y = position.y;
			this.position.z = position.z;
		}
		
		public void setRotation(Vector3 eulerAngles) {
			rotation.x = eulerAngles.x;
			rotation.y = eulerAngles.y;
			rotation.z = eulerAngles.z;
		}
	}
}
