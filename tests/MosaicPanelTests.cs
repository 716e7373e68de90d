/*
 * Exercises MosaicPanel through its public methods, and through its private fields via reflection.
 * It checks the message ShowInfo builds from a key letter and a setting index, and the mosaic that
 * DoStep paints after DoStart takes a snapshot of a form. It also covers the static image and
 * colour helpers and the HsvColor round trip. The mosaic test changes saved user settings and
 * restores them in finally, so later tests see the old values.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Utilities;
using Xunit;
using Yahoo_MailChecker;
using Yahoo_MailChecker.Properties;

public class MosaicPanelTests {
	/// <summary>
	/// Reads a private instance field by name; if the name is absent, GetField returns null and the
	/// call throws NullReferenceException.
	/// </summary>
	private static T Field<T>( MosaicPanel panel, string name ) => (T)typeof( MosaicPanel ).GetField( name, BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( panel );

	[Fact]
	public void ShowInfoTellsTheSettingChosen() {
		using( var form = new Form() )
		using( var panel = new MosaicPanel() ) {
			panel.ShowInfo( form, "M", 3 );
			Assert.Equal( "プレビューフォームを閉じる時の効果を設定しました。\n\n\u3000・Ctrl + Alt + M \t: モザイク(単色)", Field<string>( panel, "message" ) );

			// A different letter and index select another setting's text and option, while the
			// Ctrl + Alt + letter line keeps the same shape.
			panel.ShowInfo( form, "B", 0 );
			Assert.Equal( "マウスクリックでボタンが反応する範囲を設定しました。\n\n\u3000・Ctrl + Alt + B \t: 従来", Field<string>( panel, "message" ) );
		}
	}

	[Fact]
	public void DoStepPaintsMosaicCellsOfTheChosenColourOverTheSnapshot() {
		int mosaic = Settings.Default.PreviewMosaic;
		Color color = Settings.Default.PreviewColor;
		Settings.Default.PreviewMosaic = 3;
		Settings.Default.PreviewColor = Color.Red;
		try {
			using( var form = new Form { ClientSize = new Size( 200, 120 ), BackColor = Color.Blue } )
			using( var panel = new MosaicPanel() ) {
				panel.DoStart( form );
				Bitmap snapshot = Field<Bitmap>( panel, "_bmp" );
				panel.DoStep();
				Bitmap bitmap = Field<Bitmap>( panel, "bitmap" );

				// DoStep paints into a new bitmap rather than drawing over the snapshot.
				Assert.NotSame( snapshot, bitmap );
				int red = 0;
				for( int x = 0 ; x < bitmap.Width ; x++ ) {
					for( int y = 0 ; y < bitmap.Height ; y++ ) {
						if( bitmap.GetPixel( x, y ).ToArgb() == Color.Red.ToArgb() ) red++;
						// A blue form's snapshot holds no red, so every red pixel counted comes
						// from DoStep.
						Assert.NotEqual( Color.Red.ToArgb(), snapshot.GetPixel( x, y ).ToArgb() );
					}
				}
				// With mosaic setting 3, some cells are red but not all of them.
				Assert.InRange( red, 1, bitmap.Width * bitmap.Height - 1 );
			}
		}
		finally {
			Settings.Default.PreviewMosaic = mosaic;
			Settings.Default.PreviewColor = color;
		}
	}

	[Fact]
	public void TheImageHelpersBrightenFadeAndPickPaleColours() {
		var bmp = new Bitmap( 2, 2 );
		bmp.SetPixel( 0, 0, Color.FromArgb( 100, 100, 100 ) );

		// Brightening adds factor × 255 to each channel: 100 + 0.2 × 255 = 151.
		Assert.Equal( Color.FromArgb( 151, 151, 151 ).ToArgb(), ( (Bitmap)MosaicPanel.GetBrightImage( bmp, 0.2f ) ).GetPixel( 0, 0 ).ToArgb() );
		// Half of 255 is 127.5, and the range allows for either rounding.
		Assert.InRange( ( (Bitmap)MosaicPanel.GetTransparentImage( bmp, 0.5f ) ).GetPixel( 0, 0 ).A, 126, 128 );

		Color pale = MosaicPanel.GetPaleRandomColor( new Random( 1 ) );
		// The fixed seed makes the result repeatable; every channel must be at least 200.
		Assert.True( pale.R >= 200 && pale.G >= 200 && pale.B >= 200 );
	}

	[Fact]
	public void HsvColorConvertsBothWays() {
		HsvColor hsv = HsvColor.FromRgb( Color.FromArgb( 255, 128, 0 ) );
		// H = 60 × 128/255 ≈ 30.12, compared to one decimal place.
		Assert.Equal( 30.1f, hsv.H, 1 );
		Assert.Equal( 1f, hsv.S );
		Assert.Equal( 1f, hsv.V );
		Assert.Equal( Color.FromArgb( 255, 128, 0 ).ToArgb(), HsvColor.ToRgb( hsv ).ToArgb() );

		hsv.S = 0.1f;
		// With S = 0.1 and V = 1, B = 255 × 0.9 = 229.5, which rounds to 230, and G = 255 × (1 −
		// 0.1 × (1 − 30.12/60)) ≈ 242.
		Assert.Equal( Color.FromArgb( 255, 242, 230 ).ToArgb(), HsvColor.ToRgb( hsv ).ToArgb() );
	}
}
