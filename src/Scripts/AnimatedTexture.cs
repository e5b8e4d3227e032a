using UnityEngine;

public class AnimatedTexture : MonoBehaviour {
	
	public Texture2D[] m_frames = null;
	public string m_layer0Name = string.Empty;
	public string m_layer1Name = string.Empty;
	public Material m_material = null;
	
	public float m_frameRate = 30.0f;
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Elapsed time measured in frames. At 30 fps, 1.01 s gives t = 30.3, so frame 30 with
		// blend 0.3.
		float t = Time.time * m_frameRate;
		// Get the number of this frame (notice the cycling)
		int frame = Mathf.FloorToInt(t);
		// Get how far we are till next frame (a number between 0 and 1)
		float blend = t - frame;
		// Ensure you never go outside the array, cycle from first to last
		frame = frame % m_frames.Length;
		int nextFrame = frame+1;
		// Wraps so the last frame blends into the first. With 4 frames, frame 3 pairs with frame
		// 0.
		nextFrame = nextFrame % m_frames.Length;
		// Set the textures in the material
		m_material.SetTexture(m_layer0Name, m_frames[frame]);
		m_material.SetTexture(m_layer1Name, m_frames[nextFrame]);
		// and set the blend amount
		m_material.SetFloat("_FrameBlend", blend);
	}
}
