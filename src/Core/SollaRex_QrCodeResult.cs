using ZXing;

namespace Us.Standard.UsTools.Core
{
	/// <summary>
	/// 二维码读取结果类
	/// </summary>
	public class SollaRex_QrCodeResult
	{
		/// <summary>
		/// 读取到的二维码内容
		/// </summary>
		public string Text { get; set; }
		
		/// <summary>
		/// 二维码格式
		/// </summary>
		public string Format { get; set; }
		
		/// <summary>
		/// 识别到的关键点
		/// </summary>
		public ResultPoint[] Points { get; set; }
		
		/// <summary>
		/// 获取结果的字符串表示
		/// </summary>
		/// <returns>格式化的结果字符串</returns>
		public override string ToString()
		{
			// Only the format and text are shown; the points are left out.
			return $"格式: {Format}, 内容: {Text}";
		}
	}
}
