using UnityEngine;
using System.Collections;

public class ShockWave : MonoBehaviour
{
	public float endSize = 5.0f;
	public float lifeTime = 1.0f;
	public float dieTime = 0.1f; // time it takes for the shockwave to die down
	public float distBetweenWaves = 0.3f; //for calculation of inner waves
	public float startAlpha = 0.8f; // starting alpha value
	public bool stayWhileDemagnetized = true;
	public bool pulsating = true;

	public float fadeOutTime = 0.2f;  // time it take to hide the shockwave when demagnetized
	bool isPlaying = false;
	public Transform outerWave;
	float startTime;
	
	// Inner waves stuff (experimental)
	float innerStartTime;
	float innerFadeDist = 0.1f; // distance to begin fading out the wave
	public float innerSpeed = 10.0f; // speed of the inner shockwave
	public Transform innerWave;
	bool fadeOut  = false;
	float fadeOutStart;
	Quaternion myRotation;
	float innerOffset;
	Vector3 innerStartScale;
	bool isOn = false;
	
	/// <summary>
	/// Example: outer x scale 1.0 and inner 0.6 give innerOffset 0.4 and innerFadeDist 0.1+0.4 =
	/// 0.5.
	/// </summary>
	void Start (){
		myRotation = transform.rotation;
		innerOffset = outerWave.localScale.x - innerWave.localScale.x;
		innerStartScale = innerWave.localScale;
		// Pulses restart at outer minus innerOffset, so fading has to begin innerFadeDist earlier
		// than that.
		innerFadeDist += innerOffset; // fix the fade distance with the offset
	}
	
	/// <summary>
	/// Runs after all Update calls, so it overrides any rotation inherited from a parent.
	/// </summary>
	void LateUpdate () {
	   // always stick to the initial rotation
	    transform.rotation = myRotation;
	}
	
	void Update (){
		float t = 0;
	 	// outer wave stuff
		
		if (isPlaying){
			float size = 0;
			t = (Time.time - startTime) / lifeTime;
           // Mathf.Lerp clamps t, so with stayWhileDemagnetized the size holds at endSize.
           // Otherwise size stays 0 and the wave collapses.
           if (t > 1.0f && !stayWhileDemagnetized){
				isPlaying = false;
		   }	
			else {
           		size = Mathf.Lerp(0.0f, endSize, t);
			}	
        	// Height is squashed to 70%: endSize 5 gives (5, 3.5, 5).
        	transform.localScale = new Vector3 (size, size * 0.7f, size);
			
			// stop the outer wave and hide when specified look
			if (!stayWhileDemagnetized){
				// Example: lifeTime 1 and dieTime 0.1 give t below 0 until 0.9 s, then alpha
				// reaches 0 at 1.0 s.
				t = (Time.time - startTime - (lifeTime - dieTime))/dieTime;
				if (t > 0.0f){
					float alpha = Mathf.Lerp(startAlpha, 0.0f, t);
	                outerWave.renderer.material.color = new Color(outerWave.renderer.material.color.r, outerWave.renderer.material.color.g, outerWave.renderer.material.color.b, alpha);
                	if (innerWave != null){
		    	        innerWave.renderer.material.color = new Color(innerWave.renderer.material.color.r, innerWave.renderer.material.color.g, innerWave.renderer.material.color.b, alpha);
                	}
				}
			}
			else if (t > 1.0f && isOn && pulsating){ // stayWhileDemagnetized
			
				// Pulsing runs only when pulsating, once the outer wave is full size and before a
				// fade-out ends.
				// An invisible inner wave restarts from scale zero.
				if (innerWave.renderer.material.color.a <=0){
				
					innerWave.renderer.material.color = new Color(innerWave.renderer.material.color.r, innerWave.renderer.material.color.g, innerWave.renderer.material.color.b, startAlpha);
				
					innerWave.localScale = Vector3.zero;
					innerStartTime = Time.time;
				}
				else{
					// The next step is checked first, so the inner wave never grows past outer
					// minus innerOffset.
					if ((innerWave.localScale.x + innerSpeed * Time.deltaTime) > (outerWave.localScale.x - innerOffset)){
						innerWave.localScale = innerStartScale;
					} else {
						float delta = innerSpeed * Time.deltaTime;
						innerWave.localScale = new Vector3 (innerWave.localScale.x + delta, innerWave.localScale.y + delta, innerWave.localScale.z + delta);
					}
	
					if (innerWave.localScale.x > (outerWave.localScale.x - innerFadeDist)){ // because offset
	                    // Fades 5 alpha per second, so 0.8 takes 0.16 s. The clamp lets alpha
	                    // reach exactly 0, which triggers the restart.
	                    float alpha = Mathf.Clamp(innerWave.renderer.material.color.a - 5 * Time.deltaTime, 0, startAlpha);
                	    innerWave.renderer.material.color = new Color(innerWave.renderer.material.color.r, innerWave.renderer.material.color.g, innerWave.renderer.material.color.b, alpha);
                	}
				}
			}
		}
		
		
		if (fadeOut && stayWhileDemagnetized ){ // only while stayWhileDemagnetized
			
			// The sound is switched off on every frame of the fade. After t passes 1, isOn stops
			// further pulses.
			t = (Time.time - fadeOutStart) / fadeOutTime; //the time it takes to fade out
			if (t > 0.0f){
				
				shockwaveSound sound = gameObject.GetComponent<shockwaveSound>();
        			if (sound != null){  
            			sound.enabled = false;
		        }
		
				float alpha = Mathf.Lerp(startAlpha, 0.0f, t);
                outerWave.renderer.material.color = new Color(outerWave.renderer.material.color.r, outerWave.renderer.material.color.g, outerWave.renderer.material.color.b, alpha);
                if (innerWave != null){
		            innerWave.renderer.material.color = new Color(innerWave.renderer.material.color.r, innerWave.renderer.material.color.g, innerWave.renderer.material.color.b, alpha);
                }
			}
			if (t > 1){
				isOn = false;
				fadeOut = false;
			}	
		}
		
		// Hide the whole waves otherwise gameObject can't be deactivated !
		if (outerWave.renderer.material.color.a <= 0){
			transform.localScale = Vector3.zero;
		}
	}
	
	public void Demagnitize(){
		// stop producing new waves and fade out the existent
		fadeOut = true;
		// Only acts when stayWhileDemagnetized is true. Otherwise the lifeTime fade applies.
		fadeOutStart = Time.time;
	}
	
	public void PlayShockWave (){
		innerWave.localScale = innerStartScale;
		
		isPlaying = true;
		isOn = true;
		startTime = innerStartTime = Time.time;
		fadeOut = false;
		
		outerWave.renderer.material.color = new Color(outerWave.renderer.material.color.r, outerWave.renderer.material.color.g, outerWave.renderer.material.color.b, startAlpha);
		if (stayWhileDemagnetized && pulsating){
			// Starting at alpha 0 makes the pulse branch in Update restart the inner wave from
			// scale zero once the outer wave is full.
			innerWave.renderer.material.color = new Color(innerWave.renderer.material.color.r, innerWave.renderer.material.color.g, innerWave.renderer.material.color.b, 0);
		} else {
		 	innerWave.renderer.material.color = new Color(innerWave.renderer.material.color.r, innerWave.renderer.material.color.g, innerWave.renderer.material.color.b, startAlpha);
		}
		
		//turn on shockwave sound when spawning new shockwaves
		shockwaveSound sound = gameObject.GetComponent<shockwaveSound>();
        if (sound != null){  
            sound.enabled = true;
		}
		
		if (sound != null && sound.enabled){
			//hacky
			StartCoroutine("StopSound");
		}
		
	}
	//hacky
	IEnumerator StopSound () {
		
        // The shockwave sound is enabled for only 0.1 s after each spawn.
        yield return new WaitForSeconds(0.1f);
        shockwaveSound sound = gameObject.GetComponent<shockwaveSound>();  
        
		if (sound != null && sound.enabled){
			sound.enabled = false;
		}
    }
    //END_hacky
	
	public void StopShockWave(){
		gameObject.SetActiveRecursively(false);
	}
}
