namespace ユーティリティ
{
	/// <summary>
	/// ショートカットのウィンドウスタイル(スクリプティングシェルの番号)
	/// </summary>
	public enum WindowStyle
	{
		通常のウィンドウ = 1,
	}
}
