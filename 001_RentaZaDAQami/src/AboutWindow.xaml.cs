using System.Windows;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.ViewModels;

namespace RentaZa.DAQami
{
  /// <summary>
  /// Interaction logic for AboutWindow.xaml
  /// </summary>
  public partial class AboutWindow : Window
  {
    private const string HTTP = "http://";
    private const string MAILTO = "mailto:";

    public AboutWindow()
    {
      InitializeComponent();
    }

    #region Private Properties

    /// <summary>
    /// Yields null when DataContext is unset or of another type, so every link handler requires the
    /// DataContext to be an AboutWindowViewModel.
    /// </summary>
    private AboutWindowViewModel ViewModel => DataContext as AboutWindowViewModel;

    #endregion

    #region EventHandlers

    private void BtnMccUrl_Click(object sender, RoutedEventArgs e)
    {
      OpenWebsite(Shared.LocalizedResources.CompanyInfo.Website);
    }

    private void BtnContact_Click(object sender, RoutedEventArgs e)
    {
      MailTo(Shared.LocalizedResources.CompanyInfo.SupportContact);
    }

    private void BtnUrlChina_Click(object sender, RoutedEventArgs e)
    {
      OpenWebsite(Shared.LocalizedResources.CompanyInfo.ChinaWebsite);
    }

    private void BtnContactChina_Click(object sender, RoutedEventArgs e)
    {
      MailTo(Shared.LocalizedResources.CompanyInfo.ChinaSupportContact);
    }

    private void BtnUrlGermany_Click(object sender, RoutedEventArgs e)
    {
      OpenWebsite(Shared.LocalizedResources.CompanyInfo.GermanyWebsite);
    }

    private void BtnContactGermany_Click(object sender, RoutedEventArgs e)
    {
      MailTo(Shared.LocalizedResources.CompanyInfo.GermanySupportContact);
    }

    #endregion

    #region Private Methods

    private void OpenWebsite(string link)
    {
      // The scheme is prepended here, so the resource values must hold bare addresses, or the
      // scheme would appear twice.
      ViewModel.OpenURL(HTTP + link);
    }

    private void MailTo(string email)
    {
      ViewModel.OpenURL(MAILTO + email);
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    #endregion
  }
}
