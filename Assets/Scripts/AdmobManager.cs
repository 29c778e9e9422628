/*
 * Declares four enums for banner ads. AdMobBanner and AdMobAndroidAd list the same five sizes in
 * the same order, and AdMobLocation and AdMobAdPlacement list the same seven screen positions in
 * the same order, each with different spelling.
 */
using UnityEngine;


public enum AdMobBanner
{
	Phone_320x50,
	Tablet_300x250,
	Tablet_468x60,
	Tablet_728x90,
	SmartBanner
}


public enum AdMobLocation
{
	TopLeft,
	TopCenter,
	TopRight,
	Centered,
	BottomLeft,
	BottomCenter,
	BottomRight
}

public enum AdMobAndroidAd
{
	phone320x50,		// 320x50
	tablet300x250,		// 300x250
	tablet468x60,		// 468x60
	tablet728x90,		// 728x90
	smartBanner
}

public enum AdMobAdPlacement {
    TopLeft,
    TopCenter,
    TopRight,
    Centered,
    BottomLeft,
    BottomCenter,
    BottomRight
}
