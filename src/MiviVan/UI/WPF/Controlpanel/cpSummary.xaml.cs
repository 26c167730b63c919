/*
 * Summarizes the links found in the checked document and prepares link-verification data. On load
 * it sets the summary text from GV.DocBag and, if GV.LinkVerBag is missing, extracts link uuids
 * from GV.DataContent and requests the verification bag, caching it in GV so later loads skip the
 * request. It hides btnLinkVer when the resulting view model has an empty document list.
 * BtnLinkVer_Click always fetches a fresh bag and replaces the cached one. Both button handlers
 * raise a start notification and, from finally, a finish one.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppD = Microsoft.Office.Interop.Word;
using Forms = System.Windows.Forms;
namespace MiviVan
{
    /// <summary>
    /// Interaction logic for cpSummary.xaml
    /// </summary>
    public partial class cpSummary : System.Windows.Controls.UserControl
    {
        public UI.Sidepane _sidepane { get; set; }
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        AppD.Application olApplication = Globals.ThisAddIn.Application;
        List<string> _folders = new List<string>();

        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);
        public event ReceiveHandler OnReceive;

        private void Receive(ProgramFunction message)
        {
            if (OnReceive == null)
                return;

            ListenerEventArgs arg = new ListenerEventArgs(message);
            OnReceive(this, arg);
        }

        public cpSummary(UI.Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With zero links the summary says so and the verification button and extra label are
            // hidden; otherwise the text comes from GV.DocBag.SummaryText.
            if (GV.DocBag.GetLinkCount()==0)
            {
                lblSummary.Text = "В тексте Вашего документа ссылки не обнаружены";
                btnLinkVer.Visibility = Visibility.Hidden;
                lblSummaryAdditional.Visibility = Visibility.Hidden;
            }
            else
            {
                lblSummary.Text = GV.DocBag.SummaryText();
                btnLinkVer.Visibility = Visibility.Visible;
                lblSummaryAdditional.Visibility= Visibility.Visible;
            }
            JalrelixProc proc = new JalrelixProc();
            btnLinkVer.Visibility = Visibility.Visible;

            try
            {
                // Only the first load, or a load after an empty response, makes the long request;
                // later loads reuse the cached bag.
                if (GV.LinkVerBag == null)
                {
                    ApiClient apiClient = new ApiClient();
                    List<string> uuids = proc.GetUuidLinks(GV.DataContent);
                    LinkVerBag docs = await apiClient.GetLinkVerBag(uuids); //Самое важно - длительная операция
                    // A null response is only logged, and GV.LinkVerBag stays null, so the next
                    // load tries again.
                    if (docs == null)
                    {
                        _logger.Warn("cpLinkVerReg: Ответ пустой Уточнение ссылок");
                        return;
                    }
                    GV.LinkVerBag = docs;
                }
                
                // The view model is built here only to test whether its document list is empty.
                LinkVerViewModel lvmLinkList = LinkVerViewModel.FromBag(GV.LinkVerBag);
								
                if (GV.DocBag == null)
                {
                    // Rebuilds the bag from the saved server content when no earlier step stored
                    // one.
                    GV.DocBag = proc.Process(GV.DataContent);
                }
								
                // Because of ?., a null DocList compares as not equal to 0 and leaves the button
                // visible; only a list with Count 0 hides it.
                if (lvmLinkList.DocList?.Count == 0)
                    btnLinkVer.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // Load-time errors are only logged; the user sees no message.
                _logger.Error("cpSummary UserControl_Loaded",ex);
            }
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
          
        }
       
        /// <summary>
        /// Raises only notifications; the finish notice follows the start notice even if a start
        /// subscriber throws.
        /// </summary>
        private void BtnOpenDocList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Receive(ProgramFunction.OpenDocListStart);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Forms.MessageBox.Show(ex.Message, "Ошибка при открытии списка документов", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Error);
            }
            finally
            {
                Receive(ProgramFunction.OpenDocListFinish);
            }
        }
        /// <summary>
        /// Always fetches a fresh bag, regardless of any cached GV.LinkVerBag, and overwrites the
        /// cache on success.
        /// </summary>
        private async void BtnLinkVer_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Receive(ProgramFunction.LinkVerStart);
				// Lets UI changes made by start subscribers be drawn before the long request.
				System.Windows.Forms.Application.DoEvents();

				ApiClient apiClient = new ApiClient();
				JalrelixProc proc = new JalrelixProc();
				List<string> uuids = proc.GetUuidLinks(GV.DataContent);
				LinkVerBag docs = await apiClient.GetLinkVerBag(uuids); //Самое важно - длительная операция
				// On a null result the cached bag stays as it was, and finally still raises
				// LinkVerFinish.
				if (docs == null)
				{
					Forms.MessageBox.Show("Ответ пустой", "Уточнение ссылок", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
					_logger.Warn("Ответ пустой Уточнение ссылок");
					return;
				}
				GV.LinkVerBag = docs;
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				Forms.MessageBox.Show(ex.Message, "Ошибка при уточнении ссылок", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Error);
			}
			finally
			{
				Receive(ProgramFunction.LinkVerFinish);
			}
		}
	}
}
