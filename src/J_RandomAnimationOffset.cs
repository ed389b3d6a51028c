using UnityEngine;

public class J_RandomAnimationOffset : MonoBehaviour {
	
	public bool 		randomizeStartFrame;
	public string 	animatorStartName;
	
	
	// Use this for initialization
	void Start () {
		
		Animator myAnimator = GetComponent<Animator>();
		
		if(!randomizeStartFrame)
		{
		
			myAnimator.Play(animatorStartName);
		}
		else
		{
			float randomOffsetTime = UnityEngine.Random.Range(0.0f,1.0f);
			
			// Layer -1 picks the first state with that name. The normalized time of 0 to 1 starts
			// each copy at a random point in its cycle, so copies do not animate in lockstep.
			myAnimator.Play(animatorStartName, -1, randomOffsetTime);
		}
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
