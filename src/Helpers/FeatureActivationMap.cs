/*
 * Reports whether a named feature is switched on, from a fixed table in the code. The private
 * constructor fills the static dictionary. IsFeatureActive calls GetInstance first so the table
 * exists before the lookup, and an identifier missing from the table counts as inactive.
 */
using System.Collections.Generic;

namespace BralaVik.Helpers
{
	public class FeatureActivationMap
	{
		/// <summary>
		/// These constants are the only keys the table holds.
		/// </summary>
		public const string Tutorial = "Tutorial";
		public const string PaymentChannel = "PaymentChannel";
		public const string ShowPreviousYearBills = "ShowPreviousYearBills";

		static Dictionary<string, bool> _featureActivationMap;
		static FeatureActivationMap _me;

		FeatureActivationMap()
		{
			_featureActivationMap = new Dictionary<string, bool>();

			_featureActivationMap[Tutorial] = true;
			_featureActivationMap[PaymentChannel] = true;
			// Changing one of these values is how a feature is switched on or off.
			_featureActivationMap[ShowPreviousYearBills] = false;
		}
		
		static FeatureActivationMap GetInstance()
		{
			if (_me == null)
			{
				_me = new FeatureActivationMap();
			}

			return _me;
		}

		public static bool IsFeatureActive(string featureId)
		{
			var active = false;

			GetInstance();
			// The key is checked first, so an unknown name returns false instead of throwing
			// KeyNotFoundException.
			if (_featureActivationMap.ContainsKey(featureId))
			{
				active = _featureActivationMap[featureId];
			}

			return active;
		}
	}
}
