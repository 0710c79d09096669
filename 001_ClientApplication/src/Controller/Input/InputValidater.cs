using System;
using System.Text.RegularExpressions;
using ClientApplication.Model.Devcice;

namespace ClientApplication.Controller.Input
{
    /// <summary>
    /// This class implements a input validater.
    /// </summary>
    public class InputValidater : IInputValidater
    {
        /// <summary>
        /// The enpoint for this class to get the devices
        /// </summary>
        private IDeviceRepository deviceRepository;

        /// <summary>
        /// The default email pattern in RFC5322 form
        /// (Source: https://stackoverflow.com/questions/201323/how-to-validate-an-email-address-using-a-regular-expression,
        /// 02.01.2020)
        /// </summary>
        private const string EmailPattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
        
        /// <summary>
        /// Create new object of type <see cref="InputValidater"/>
        /// </summary>
        /// <param name="deviceRepository">The device repository</param>
        public InputValidater(IDeviceRepository deviceRepository)
        {
            this.deviceRepository = deviceRepository;
        }

        /// <inheritdoc />
        public bool IsValidEmail(string email)
        {
            // Matching ignores case and is anchored at both ends with \A and \Z, so \Z still
            // accepts one trailing newline.
            return !String.IsNullOrEmpty(email) && Regex.IsMatch(email, EmailPattern, RegexOptions.IgnoreCase);
        }

        /// <inheritdoc />
        public bool IsValidPassword(string password)
        {
            // Only the length is checked: for example "aaaaaaaa" with eight characters passes and
            // seven characters fail.
            return !String.IsNullOrEmpty(password) && password.Length >= 8;
        }

        /// <inheritdoc />
        public bool IsValidConfirmationPassword(string password1, string password2)
        {
            // The comparison is ordinal and case sensitive, so "Password1" and "password1" differ.
            return IsValidPassword(password1) && !String.IsNullOrEmpty(password2) && password1 == password2;
        }
        
        /// <inheritdoc />
        public bool IsUsedName(string name)
        {
            // Checks only devices held in memory; the comparison is exact and case sensitive, and
            // a null name matches a device whose name is null.
            foreach (Device device in deviceRepository.GetModels())
            {
                if (device.Name == name)
                {
                    // Returns on the first match, so duplicate names in the repository do not
                    // matter.
                    return true;
                }
            }
            
            return false;
        }
    }
}
