/*
 * Holds the name of the template a message window shows; the field starts at the user deal and
 * privacy policy template, the constructor replaces it, and setting it notifies bindings.
 */
using IxdeNia.Helpers.Context;

namespace IxdeNia.ViewModels.LinkText
{
    public class WinMessageFormModel: ContextBase
    {
        #region Field

        private string _selectTemplate = "UserDealPrivacyPolicy";

        #endregion

        #region Bindings

        public string SelectTemplate
        {
            get
            {
                return _selectTemplate;
            }
            set
            {
                _selectTemplate = value;

                OnPropertyChanged("SelectTemplate");
            }
        }


        #endregion
        public WinMessageFormModel(string select)
        {
            SelectTemplate = select;
        }

    }
}
