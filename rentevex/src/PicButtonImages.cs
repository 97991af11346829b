/*
 * Loads the up, down and enter images for a picture button from one file and its -down and -enter
 * siblings, falling back to the up image for a missing sibling. When the file's write time
 * changes, ReloadCheck reloads the images and re-initializes the PicButton objects held in
 * buttons. Callers read the images through getImage by status string.
 */
namespace rentevex {
 using System;
 using System.Collections;
 using System.Drawing;
 using System.Drawing.Drawing2D;
 using System.IO;
 using System.Windows.Forms;

public class PicButtonImages {
    private Image up;
    private Image down;
    private Image enter;
    public DateTime datetime;
  public string name = "";
  public string filename = "";
  public bool animated = false;
  public ArrayList buttons = new ArrayList();
  public bool upfound = false;
  public bool downfound = false;
  public bool enterfound = false;
  public PicButtonImages(string filename,Control control) {
    this.filename = filename;
    LoadImages(control);
  }
  public void LoadImages(Control control) {
      upfound = false;
      downfound = false;
      enterfound = false;
      if (up != null) {
          up.Dispose();
          up = null;
      }
      if (down != null) {
          down.Dispose();
          down = null;
      }
      if (enter != null) {
          enter.Dispose();
          enter = null;
      }
    FileInfo newfile = new FileInfo(filename);
    datetime = newfile.LastWriteTime;
    this.name = newfile.Name;
    string extension = newfile.Extension;
    // The suffix goes before the extension, so skin/ok.png gives skin/ok-down.png and
    // skin/ok-enter.png; Replace removes every occurrence of the extension text, not only the last
    // one.
    string filenamedown = this.filename.Replace(extension,"")+"-down"+extension;
    string filenameenter = this.filename.Replace(extension, "") + "-enter" + extension;
    try {
        string fileup = this.filename.ToUpper();
        up = control.ImageFromFile(this.filename);
        // Animated GIFs are reopened with Image.FromFile so ImageAnimator can step through their
        // frames; other images keep what control.ImageFromFile returned.
        if (fileup.EndsWith("GIF") && ImageAnimator.CanAnimate(up)) {
            animated = true;
            up.Dispose();
            up = Image.FromFile(this.filename);
        }
        upfound = true;
    } catch (Exception) {
        SolidBrush brush = new SolidBrush(Color.Yellow);
        up = new Bitmap(1,1);
        Graphics g = Graphics.FromImage(up);
        g.FillRectangle(brush,new Rectangle(0,0,1,1));
        g.Dispose();
    }
    try {
        // down and enter may be the same object as up. If loading down fails, the catch leaves
        // down and enter null.
        if (!File.Exists(filenamedown)) down = up;
        else {
            down = control.ImageFromFile(filenamedown);
            downfound = true;
        }
        if (!File.Exists(filenameenter)) enter = up;
        else {
            enter = control.ImageFromFile(filenameenter);
            enterfound = true;
        }
    } catch (Exception) {
    }
  }

  /// <summary>
  /// On a changed write time the images reload, buttons is replaced by an empty list, and each
  /// button from the old list is re-initialized before that old list is cleared.
  /// </summary>
  public void ReloadCheck(Control control) {
      FileInfo newfile = new FileInfo(filename);
      if (datetime != newfile.LastWriteTime) {
          LoadImages(control);
          ArrayList buttons = this.buttons;
          this.buttons = new ArrayList();
          for (int i = 0; i < buttons.Count; i++) {
              PicButton pb = (PicButton)buttons[i];
              pb.initializePBImagesReload(control);
          }
          buttons.Clear();
      }
  }
  public override string ToString() {
    return name;
  }
  /// <summary>
  /// An unknown status gets a new 1x1 bitmap on every call.
  /// </summary>
  public Image getImage(string status) {
    if (status == "up") return this.up;
    else if (status == "down") return this.down;
    else if (status == "enter") return this.enter;
    else return new Bitmap(1, 1);
  }
}
}
