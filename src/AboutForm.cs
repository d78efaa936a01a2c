/*
 * Shows a small about dialog whose text is painted straight onto the form in OnPaint instead of
 * being held in labels. The KeyUp handler closes the dialog when Escape is released.
 */
namespace SQLSeverConsole 
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

  public class AboutForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public AboutForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutForm));
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
      this.ClientSize = new System.Drawing.Size(312, 101);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "AboutForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "About SQL Commander";
      this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AboutForm_KeyUp);

    }
    #endregion

    /// <summary>
    /// Escape is the only key handled; every other key release is ignored.
    /// </summary>
    private void AboutForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if(e.KeyCode == Keys.Escape)
      {
        Close();
      }
    }

    /// <summary>
    /// Runs on every repaint, so the text is redrawn whenever the form is invalidated. base.OnPaint
    /// runs first so any Paint subscribers still get the event.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint (e);

      // Graphics object 
      Graphics g = e.Graphics; 

      // Vertical pixel position of the next line. Each line adds the font height plus 5 pixels of
      // spacing, so with a 14-pixel font the four rows start at 10, 29, 48 and 67.
      float CurrentHeight = 10;

      g.DrawString("Product: SQL Server Commander",Font,Brushes.Blue, 10, CurrentHeight);
      CurrentHeight += Font.Height + 5;
      g.DrawString("Created By: Robin Hale",Font,Brushes.Blue, 10, CurrentHeight);
      CurrentHeight += Font.Height + 5;
      g.DrawString("Purpose:", Font,Brushes.Blue, 10, CurrentHeight);
      CurrentHeight += Font.Height + 5;
      g.DrawString("SQL Commander is an interface meant for MSDE.", Font,Brushes.Black, 10, CurrentHeight);
      CurrentHeight += Font.Height + 5;
    }
  }
} 
