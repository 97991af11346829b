/*
 * Describes a named pair of sounds, one played on entering and one on clicking, each named
 * relative to the skin's sounds folder. The Play methods build the full path into realenter or
 * realclick and start a new thread that calls winmm PlaySound only if that file exists.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;


namespace rentevex
{
	public class SoundResource
	{
		[DllImport("winmm.dll")]
		private static extern int PlaySound(string filename, int handle,int mode);

		public string name="";
		public string enter="";
		public string click="";

		public string realenter="";
		public string realclick="";

		public SoundResource(string name,string enter,string click)
		{
			this.name=name;
			this.enter=enter;
			this.click=click;
		}
		public override string ToString()
		{
			return name;
		}
		private void playClickSoundThread()
		{
			if (File.Exists(realclick))
			{
				PlaySound(realclick,0,0x00020000);	
			}
		}
		private void playEnterSoundThread()
		{
			if (File.Exists(realenter))
			{
				PlaySound(realenter,0,0x00020000);	
			}
		}
		public void PlayClickSound(Control control)
		{
			// An empty file name means this resource has no click sound, so no thread starts.
			if (this.click!="")
			{
				this.realclick=control.skinDir+"sounds/"+click;
				Thread click_sound=new Thread(new System.Threading.ThreadStart(playClickSoundThread));
				click_sound.Start();
			}
		}
		public void PlayEnterSound(Control control)
		{
			// The same rule applies to the enter sound.
			if (this.enter!="")
			{
				this.realenter=control.skinDir+"sounds/"+enter;
				Thread click_sound=new Thread(new System.Threading.ThreadStart(playEnterSoundThread));
				
				click_sound.Start();
			}
		}
	}
}
