/*
 * Named game colors, each built anew on every property read. Color32 channels are bytes that
 * become 0..1 floats, so alpha 191 is about 0.75.
 */
using UnityEngine;
public class Colors{
	
	public static Color LimeGreen
	{
		get
		{
			return new Color32(144, 214, 34, 255);
		}
	}
	
	public static Color SmoothRed
	{
		get
		{
			return new Color32(249, 63, 63, 255);	
		}
	}
	
	public static Color IceBlue
	{
		get
		{
			// Alpha 0.75 makes this translucent, matching the 191-byte alpha of TNTRed and
			// TNTGray.
			return new Color(0.21484375f, 0.6862745f, 1.0f, 0.75f);
		}
	}
	
	public static Color TNTRed
	{
		get
		{
			return new Color32(247, 15, 15, 191);
		}
	}
	
	public static Color TNTGray
	{
		get
		{
			return new Color32(18, 18, 18, 191);
		}
	}
	
	public static Color PoisonGreen
	{
		get
		{
			// Dividing each channel by 255 gives the same float scale Color32 produces. Alpha is
			// set directly as 0.75.
			return new Color(145 / 255.0f, 215 / 255.0f, 34 / 255.0f, 0.75f);
		}
	}
	
	public static Color Gold
	{
		get
		{
			return new Color32(222, 194, 103, 255);
		}
	}
	
	public static Color Silver
	{
		get
		{
			return new Color32(164, 168, 177, 255);
		}
	}
	
	public static Color Bronze
	{
		get
		{
			return new Color32(138, 131, 83, 255);
		}
	}
}
