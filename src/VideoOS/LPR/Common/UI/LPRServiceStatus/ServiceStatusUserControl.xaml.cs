/*
 * Code-behind of a WPF control for one LPR server's status. Its column headers come from
 * LPRServiceStatusHelper's resources in the current UI culture. Setting Status refreshes the
 * status text and the camera list together.
 */
using System.Globalization;
using System.Windows.Controls;
using VideoOS.LPR.Common.WCF.DataContracts;

namespace VideoOS.LPR.Common.UI.LPRServiceStatus
{
    /// <summary>
    /// Shows an LPR server's status text and its LPR cameras.
    /// </summary>
    public partial class ServiceStatusUserControl : UserControl
    {
        private GetStatusResp _status;

        public ServiceStatusUserControl()
        {
            InitializeComponent();
            _nameColumn.Header = LPRServiceStatusHelper.Strings.GetString("ColumnName", CultureInfo.CurrentUICulture);
            _frameRateColumn.Header = LPRServiceStatusHelper.Strings.GetString("ColumnFrameRate", CultureInfo.CurrentUICulture);
            _stateColumn.Header = LPRServiceStatusHelper.Strings.GetString("ColumnState", CultureInfo.CurrentUICulture);
            // Runs the setter so the control starts with the no-answer text and an empty list.
            Status = null;
        }

        public GetStatusResp Status
        {
            get { return _status; }
            set
            {
                _status = value;
                _statusTextBlock.Text = new LPRServiceStatusHelper(value, CultureInfo.CurrentUICulture).StatusText;
                // The list binds to the answer's array itself, so a new answer must be assigned
                // again to show.
                _videoSourceListView.ItemsSource = value == null ? null : value.VideoSourceStatuses;
            }
        }
    }
}
