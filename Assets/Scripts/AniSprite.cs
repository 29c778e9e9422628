/*
 * Animates a sprite sheet by moving the renderer material's texture offset and scale to the frame
 * chosen from Time.time; aniSprite must be called every frame, as Start and Update do nothing.
 */
using UnityEngine;

public class AniSprite : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}

	
	// Update is called once per frame
	void Update()
	{
	}

	public void aniSprite(int columnSize, int rowSize, int colFrameStart, int rowFrameStart, int totalFrames, int framesPerSecond)
	{
		var animStatus = (int)(Time.time * framesPerSecond);
		animStatus %= totalFrames;

		var visiblePart = new Vector2(1.0f/columnSize, 1.0f/rowSize);

		var tY = animStatus/columnSize;
		var tX = animStatus%columnSize;

		var offset = new Vector2((tX + colFrameStart)*visiblePart.x, 
						 1.0f - visiblePart.y - (tY + rowFrameStart)*visiblePart.y);
		renderer.material.mainTextureOffset = offset;
		renderer.material.mainTextureScale = visiblePart;
	}
}
