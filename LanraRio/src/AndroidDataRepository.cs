/*
 * Stores the app's settings and user data in Android shared preferences, and reads a bundled board
 * program file from the app assets. Each domain object passes itself to a Get method, which fills
 * its properties from stored keys or falls back to defaults. It also passes itself to a Save
 * method, which opens an editor, writes every field and commits. SharedPreferences, AssetManager
 * and RootFolderPath are only assigned through setters, so the owner must set each one before the
 * calls that use it. Files returns null until RootFolderPath is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.Res;
using CyraNor;


namespace LanraRio
{
	public class AndroidDataRepository : IDataRepository
	{
        #region files repository
		/// <summary>
		/// Replaced by a new instance each time RootFolderPath is assigned, and null before that.
		/// </summary>
		FilesRepository filesRepository;
		public IFilesRepository Files
		{
			get
			{
                return filesRepository;
			}
		}
		#endregion

		#region asset manager
		AssetManager assetManager;
		public AssetManager AssetManager
		{
			set
			{
				assetManager = value;
			}
		}
		#endregion

		#region shared preferences
		/// <summary>
		/// Every Get and Save method below uses this store, so calling any of them before it is set
		/// throws.
		/// </summary>
		ISharedPreferences sharedPreferences;
		public ISharedPreferences SharedPreferences
		{
			set
			{
				sharedPreferences = value;
			}
		}
		#endregion

		#region root path folder

		/// <summary>
		/// Each assignment builds a new files repository rooted at the given folder, so Files
		/// returns a different object afterward.
		/// </summary>
		public string RootFolderPath
		{
			set
			{
                filesRepository = new FilesRepository(value);
			}
		}
		#endregion

        public AndroidDataRepository()
		{
		}

		#region Board program code
		/// <summary>
		/// Both the asset stream and the copy in memory are disposed.
		/// </summary>
		public Byte[] GetRequiredBoardProgramCode()
		{
            string boardProgramCodeFileName = "LanraRioBT.hex";
            using(Stream stream = assetManager.Open(boardProgramCodeFileName))
            using(var memoryStream = new MemoryStream())
            {
                // The whole asset is read into memory, and the returned array stays usable after
                // both streams are disposed.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
		}
		#endregion

        #region Alarm base values
        public void GetAlarmBaseValue(StatusValue statusValue)
		{
            // The value is keyed by the StatusValue's AlarmId; when nothing is stored, its own
            // DefaultBaseAlarmValue is used.
            statusValue.AlarmBaseValue = sharedPreferences.GetFloat(statusValue.AlarmId, statusValue.DefaultBaseAlarmValue);
		}

        public void SaveAlarmBaseValue(StatusValue statusValue)
		{
			ISharedPreferencesEditor editor = sharedPreferences.Edit();

            editor.PutFloat(statusValue.AlarmId, statusValue.AlarmBaseValue);
			// Commit writes synchronously, and each save method commits its own editor.
			editor.Commit();
		}
		#endregion

		#region Banks
		public void GetBankValueType(ValueBank valueBank)
		{
            // The Contains check leaves a bank untouched when nothing was saved, so it keeps the
            // type set in its constructor. A stored -1 (EmptyValue) marks the bank empty.
            if(sharedPreferences.Contains(valueBank.BankId))
            {
                valueBank.SetValueTypeKey(sharedPreferences.GetInt(valueBank.BankId, ValueBank.EmptyValue));
            }
		}

        public void SaveBankValueType(ValueBank valueBank)
		{
			ISharedPreferencesEditor editor = sharedPreferences.Edit();

            editor.PutInt(valueBank.BankId, valueBank.GetValueTypeKey());
			editor.Commit();
		}

		public void GetOneAndOnlyBank(ValuesBanksCollection valuesBanksCollection)
		{
            // With no stored key, -1 comes back, and the collection's setter turns that into no
            // selected bank; a stored 3 selects bank 3.
            valuesBanksCollection.OneAndOnlyBankValue = sharedPreferences.GetInt
                        (valuesBanksCollection.OneAndOnlyBankId, valuesBanksCollection.EmptyOneAndOnlyBankValue);
		}

        public void SaveOneAndOnlyBank(ValuesBanksCollection valuesBanksCollection)
		{
			ISharedPreferencesEditor editor = sharedPreferences.Edit();

            editor.PutInt(valuesBanksCollection.OneAndOnlyBankId, valuesBanksCollection.OneAndOnlyBankValue);
			editor.Commit();
		}
		#endregion

        #region Configuration
        public void GetConfigurationValues(Configuration configuration)
        {
            // Enums are stored as their int values. Missing keys fall back to air-fuel ratio, kPa,
            // Celsius, comma and start-online true, while the lambda calibration keeps its current
            // A and B.
            configuration.AfrUnitType  = (AfrUnitType)sharedPreferences.GetInt(configuration.AfrUnitTypeId, (int)AfrUnitType.AirFuelRatio);
            configuration.PressureUnitType = (PressureUnitType)sharedPreferences.GetInt(configuration.PressureUnitTypeId, (int)PressureUnitType.KPa);
            configuration.TemperatureUnitType = (TemperatureUnitType)sharedPreferences.GetInt(configuration.TemperatureUnitTypeId, (int)TemperatureUnitType.Celsius);
            configuration.DecimalSeparatorType = (DecimalSeparatorType)sharedPreferences.GetInt(configuration.DecimalSeparatorTypeId, (int)DecimalSeparatorType.Comma);
            configuration.LambdaCalibration.A = sharedPreferences.GetFloat(configuration.LambdaCalibrationAId, configuration.LambdaCalibration.A);
            configuration.LambdaCalibration.B = sharedPreferences.GetFloat(configuration.LambdaCalibrationBId, configuration.LambdaCalibration.B);
            configuration.StartOnlineLocationWhenAppStarts = sharedPreferences.GetBoolean(configuration.StartOnlineLocationWhenAppStartsId, true);
        }

        public void SaveConfigurationValues(Configuration configuration)
        {
            ISharedPreferencesEditor editor = sharedPreferences.Edit();

            editor.PutInt(configuration.AfrUnitTypeId, (int)configuration.AfrUnitType);
            editor.PutInt(configuration.PressureUnitTypeId, (int)configuration.PressureUnitType);
            editor.PutInt(configuration.TemperatureUnitTypeId, (int)configuration.TemperatureUnitType);
            editor.PutInt(configuration.DecimalSeparatorTypeId, (int)configuration.DecimalSeparatorType);
            editor.PutFloat(configuration.LambdaCalibrationAId, configuration.LambdaCalibration.A);
            editor.PutFloat(configuration.LambdaCalibrationBId, configuration.LambdaCalibration.B);
            editor.PutBoolean(configuration.StartOnlineLocationWhenAppStartsId, configuration.StartOnlineLocationWhenAppStarts);

            editor.Commit();
        }
        #endregion

        #region User and roles
        public void GetUserRolesAndValidityTimes(UserManager userManager)
        {
            // Missing keys give an empty user name, SavePassword true and an empty password.
            userManager.User.UserName = sharedPreferences.GetString(userManager.UserNameId, "");
            userManager.User.SavePassword = sharedPreferences.GetBoolean(userManager.SavePasswordId, true);

            string encriptedPassword = sharedPreferences.GetString(userManager.PasswordId, "");
            // An empty stored string means no saved password, so AesAlgorithm is not called.
            userManager.User.Password = (encriptedPassword != "") ? 
                        AesAlgorithm.DecryptStringFromBase64String(encriptedPassword): "";

            var rolesFromPreferences = new List<bool>();
            // One boolean is read per RoleName value, in enum order, and each defaults to false,
            // so array index i follows that order.
            foreach(RoleName roleName in Enum.GetValues(typeof(RoleName)))
            {
                rolesFromPreferences.Add(sharedPreferences.GetBoolean(userManager.GetRoleKey(roleName), false));
            }

            userManager.User.Roles = rolesFromPreferences.ToArray();
            // A missing key yields DateTime.MinValue's own text, which parses back to MinValue.
            userManager.LastRolesRefreshTime = DateTime.Parse(sharedPreferences.        
                       GetString(userManager.LastRolesRefreshTimeId, DateTime.MinValue.ToString()));
            userManager.LastRolesValidityCheckTime = DateTime.Parse(sharedPreferences.  
                       GetString(userManager.LastRolesValidityCheckTimeId, DateTime.MinValue.ToString()));
        }

        public void SaveUserRolesAndValidityTimes(UserManager userManager)
        {
            ISharedPreferencesEditor editor = sharedPreferences.Edit();

            editor.PutString(userManager.UserNameId, userManager.User.UserName);
            editor.PutBoolean(userManager.SavePasswordId, userManager.User.SavePassword);

            // The password is stored only while SavePassword is set. Otherwise an empty string
            // overwrites any earlier one, and the loader reads that as no password.
            if(userManager.User.SavePassword)
            {
                editor.PutString(userManager.PasswordId, 
                    AesAlgorithm.EncryptStringToBase64String(userManager.User.Password));
            }
            else
            {
                editor.PutString(userManager.PasswordId, "");
            }

            // Role i is saved under the key of (RoleName)i, matching the order in which the loader
            // rebuilds the array.
            for(int i = 0; i < userManager.User.Roles.Length; i++)
            {
                editor.PutBoolean(userManager.GetRoleKey((RoleName)i), userManager.User.Roles[i]);
            }
            
            // Times are written with ToString and read with DateTime.Parse under the current
            // culture; the default text keeps whole seconds, so fractions are lost on reload.
            editor.PutString(userManager.LastRolesRefreshTimeId, userManager.LastRolesRefreshTime.ToString());
            editor.PutString(userManager.LastRolesValidityCheckTimeId, userManager.LastRolesValidityCheckTime.ToString());
            editor.Commit();
        }
        #endregion
    }
}
