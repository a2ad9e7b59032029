using System;
using System.Globalization;
using CyraNor;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	public interface ILambdaCalibrationView
	{
		event Action Created;
		event Action<string, string> SaveClicked;
		void SetCalibration(string a, string b);
		void ShowMessage(string message);
		void Close();
	}

	/// <summary>
	/// Shows the calibration coefficients A and B with the user's decimal separator and saves what
	/// the user typed; a value that is not a number is refused with a message.
	/// </summary>
	public class LambdaCalibrationController
	{
		ILambdaCalibrationView view;
		Configuration configuration;
		NumberFormatInfo numberFormatInfo = new NumberFormatInfo();

		public LambdaCalibrationController(ILambdaCalibrationView view, Configuration configuration)
		{
			this.view = view;
			this.configuration = configuration;
			numberFormatInfo.NumberDecimalSeparator = configuration.DecimalSeparator.Value;
			view.Created += HandleViewCreated;
			view.SaveClicked += HandleSaveClicked;
		}

		void HandleViewCreated()
		{
			view.SetCalibration(configuration.LambdaCalibration.A.ToString(numberFormatInfo), configuration.LambdaCalibration.B.ToString(numberFormatInfo));
		}

		void HandleSaveClicked(string a, string b)
		{
			float valueA, valueB;
			if (float.TryParse(a, NumberStyles.Float, numberFormatInfo, out valueA) && float.TryParse(b, NumberStyles.Float, numberFormatInfo, out valueB))
			{
				configuration.ChangeLambdaCalibration(new LambdaCalibration { A = valueA, B = valueB });
				view.Close();
			}
			else
			{
				view.ShowMessage(Resources.ViewLambdaCalibrationNotANumber);
			}
		}
	}
}
