/*
 * The Description texts become the platformName value in the authorize URL.
 */
using System.ComponentModel;

namespace JaltaRia.AuthenticationSdk.Model
{
	public enum Platform
	{
		[Description("android")]
		Android,
		[Description("ios")]
		iOS
	}
}
