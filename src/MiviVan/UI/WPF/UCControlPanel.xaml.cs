/*
 * Hosts the control panel, made of a content area, MainContent, and a tab combo, cbControl. The
 * tabs are 0 main, 1 link verification, 2 document list and 3 profile. Child pages raise
 * ProgramFunction messages, and _cpMain_OnReceive swaps MainContent in response. Every page built
 * here, except cpLoading placeholders, has its OnReceive wired back to that same handler, so one
 * dispatcher drives all navigation. The _loaded flag gates CbControl_SelectionChanged: code that
 * sets SelectedIndex itself clears the flag first, so the tab handler does not replace the page
 * just shown.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.State;
using MiviVan.Utils;
using log4net;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MiviVan
{
    /// <summary>
    /// Логика взаимодействия для UCControlPanel.xaml
    /// </summary>
    public partial class UCControlPanel : UserControl
    {
        /// <summary>
        /// Cached pages: _cpMain, _cpLinkVerReg and _cpDocList are reused by the tab handler, while
        /// most others are rebuilt each time they open.
        /// </summary>
        private cpMain _cpMain;
        private cpSummary _cpSummary;
		private cpCheckDocsSummary _cpCheckDocsSummary;
		private cpCheckDocs _cpCheckDocs;
		private cpUnverLinksDeleted _cpUnverLinksDeleted;
		private cpDoclist _cpDocList;
        private cpLinkVerAnon _cpLinkVerAnon;
        private cpLinkVerReg _cpLinkVerReg;
        private cpLevels _cpLevels;
        private cpProfile _cpProfile;
        private cpVersionChoise _cpVersionChoise;
        private cpVersionPremiumChoise _cpVersionPremiumChoise;
        private cpLinkVersionConfirm _cpLinkVersionConfirm;

        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;
        private List<string> _folders = new List<string>();
        /// <summary>
        /// False until Loaded has built _cpMain, and briefly false during programmatic tab changes;
        /// while false, tab selection changes are ignored.
        /// </summary>
        private bool _loaded = false;

		public UI.Sidepane _sidepane { get; set; }

		public UCControlPanel(UI.Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Built once and kept; OpenControlPanel and tab 0 show this same instance.
                MainContent.Content = _cpMain = new cpMain(_sidepane);
                _cpMain.OnReceive += _cpMain_OnReceive;

                bool isLogged = P.IsLogged();

                // The profile icon reflects login state only at load time.
                imgProfile.Source = !isLogged ? (ImageSource)this.FindResource("svgProfile") :
                    (ImageSource)this.FindResource("svgUser");

                // Set last, so a selection change raised during initialization cannot reach the
                // tab handler while _cpMain is still null.
                _loaded = true;
			}
            catch(Exception ex)
            {
                // On failure _loaded stays false and the tab combo does nothing.
                _logger.Error("UCControlPanel loaded", ex);
            }
        }

        /// <summary>
        /// Central navigation: Start messages show a cpLoading placeholder, and Finish and Open
        /// messages build the matching page and subscribe to it.
        /// </summary>
        private void _cpMain_OnReceive(object sender, ListenerEventArgs e)
        {
            switch (e.Function)
            {
                case ProgramFunction.PutLinksStart:
                    MainContent.Content = new cpLoading(_sidepane, "Ставим ссылки...");
                    break;
				case ProgramFunction.CheckDocsStart:
					MainContent.Content = new cpLoading(_sidepane, "Выполняется проверка...");
					break;
				case ProgramFunction.PutLinksFinish:
                    // A fresh summary page is built on each run. Clearing _loaded matters here: if
                    // SelectedIndex changes from 0 to 2, SelectionChanged fires, and with the flag
                    // set, case 2 would put the document list over the summary.
                    MainContent.Content = _cpSummary = new cpSummary(_sidepane);
                    _cpSummary.OnReceive += _cpMain_OnReceive;
                    _loaded = false;
                    cbControl.SelectedIndex = 2;
                    _loaded = true;
                    break;
				case ProgramFunction.CheckDocsFinish:
					MainContent.Content = _cpCheckDocsSummary = new cpCheckDocsSummary(_sidepane);
					_cpCheckDocsSummary.OnReceive += _cpMain_OnReceive;
					_loaded = false;
					cbControl.SelectedIndex = 2;
					_loaded = true;
					break;
				case ProgramFunction.OpenDocListStart:
					MainContent.Content = new cpLoading(_sidepane, "Загрузка...");
					break;
				case ProgramFunction.OpenDocListFinish:
					// The old list page is replaced, and tab 2 then reuses this new instance.
					MainContent.Content = _cpDocList = new cpDoclist(_sidepane);
					_cpDocList.OnReceive += _cpMain_OnReceive;
					_loaded = false;
					cbControl.SelectedIndex = 2;
					_loaded = true;
					break;
				case ProgramFunction.LinkVerStart:
					MainContent.Content = new cpLoading(_sidepane, "Загрузка...");
					break;
				case ProgramFunction.LinkVerFinish:
                    // Logged-in users get a new cpLinkVerReg, which tab 1 later reuses; others get
                    // cpLinkVerAnon built with false.
                    if (P.IsLogged())
                    {
                        MainContent.Content = _cpLinkVerReg = new cpLinkVerReg(_sidepane);
                        _cpLinkVerReg.OnReceive += _cpMain_OnReceive;
                        _loaded = false;
                    }
                    else
                    {
                        MainContent.Content = _cpLinkVerAnon = new cpLinkVerAnon(_sidepane, false);
                        _cpLinkVerAnon.OnReceive += _cpMain_OnReceive;
                    }

                    cbControl.SelectedIndex = 1;
                    _loaded = true;
                    break;
                case ProgramFunction.OpenControlPanel:
                    // Returns to the cached main page; Redraw refreshes the banner in case premium
                    // status changed.
                    MainContent.Content = _cpMain;
                    _cpMain.Redraw();
                    _loaded = false;
                    cbControl.SelectedIndex = 0;
                    _loaded = true;
                    break;
                // Pages opened from here on leave the tab selection as it is.
                case ProgramFunction.OpenLevels:
                    MainContent.Content = _cpLevels = new cpLevels(_sidepane);
                    _cpLevels.OnReceive += _cpMain_OnReceive;
                    break;
                case ProgramFunction.OpenVersionPremiumChoise:
                    MainContent.Content = _cpVersionPremiumChoise = new cpVersionPremiumChoise(_sidepane);
                    _cpVersionPremiumChoise.OnReceive += _cpMain_OnReceive;
                    break;
                case ProgramFunction.VersionPremiumConfirm:
                    MainContent.Content = _cpLinkVersionConfirm = new cpLinkVersionConfirm(_sidepane);
                    _cpLinkVersionConfirm.OnReceive += _cpMain_OnReceive;
                    break;
                case ProgramFunction.OpenVersionChoise:
                    MainContent.Content = _cpVersionChoise = new cpVersionChoise(_sidepane);
                    _cpVersionChoise.OnReceive += _cpMain_OnReceive;
                    break;
                case ProgramFunction.OpenProfile:
					MainContent.Content = _cpProfile = new cpProfile(_sidepane);
					_cpProfile.OnReceive += _cpMain_OnReceive;
					break;
				case ProgramFunction.JalrelixSearchHyperlinksDeleted:
					MainContent.Content = _cpUnverLinksDeleted = new cpUnverLinksDeleted(_sidepane);
					_cpUnverLinksDeleted.OnReceive += _cpMain_OnReceive;
					break;
				case ProgramFunction.CheckDocsOpen:
                    // Premium users get the check page; others get cpLinkVerAnon built with true,
                    // the only place it is built with that argument.
                    if (P.IsPremium())
                    {
                        MainContent.Content = _cpCheckDocs = new cpCheckDocs(_sidepane);
                        _cpCheckDocs.OnReceive += _cpMain_OnReceive;
                    }
                    else
                    {
                        MainContent.Content = _cpLinkVerAnon = new cpLinkVerAnon(_sidepane, true);
                        _cpLinkVerAnon.OnReceive += _cpMain_OnReceive;
                    }
					break;
			}
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Tab navigation driven by the user; it is ignored while _loaded is false, and errors are
        /// only logged.
        /// </summary>
        private void CbControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_loaded)
                return;

            try
            {
                switch (cbControl.SelectedIndex)
                {
                    case 0:
                        MainContent.Content = _cpMain;
                        _cpMain.Redraw();
                        break;
                    case 1:
                        // The registered page is created lazily and then reused, while the
                        // anonymous page is rebuilt on every selection.
                        if (P.IsLogged())
                        {
                            if (_cpLinkVerReg == null)
                            {
                                _cpLinkVerReg = new cpLinkVerReg(_sidepane);
                                _cpLinkVerReg.OnReceive += _cpMain_OnReceive;
                            }
                            MainContent.Content = _cpLinkVerReg;
                        }
                        else
                        {
                            MainContent.Content = _cpLinkVerAnon = new cpLinkVerAnon(_sidepane, false);
                            _cpLinkVerAnon.OnReceive += _cpMain_OnReceive;
                        }
                        break;
                    case 2:
                        // The list page is created lazily if no run has produced one yet.
                        if (_cpDocList == null)
                        {
                            _cpDocList = new cpDoclist(_sidepane);
                            _cpDocList.OnReceive += _cpMain_OnReceive;
                        }

                        MainContent.Content = _cpDocList;
                        break;
                    case 3:
                        // The profile page is rebuilt on every selection.
                        MainContent.Content = _cpProfile = new cpProfile(_sidepane);
                        _cpProfile.OnReceive += _cpMain_OnReceive;
                        break;
                }
            }
            catch(Exception ex)
            {
                _logger.Error("CbControl_SelectionChanged", ex);
            }
        }

        private void ImgProfile_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the profile and syncs the combo to tab 3 with _loaded cleared, so the tab
            // handler does not build a second profile page.
            MainContent.Content = _cpProfile = new cpProfile(_sidepane);
            _cpProfile.OnReceive += _cpMain_OnReceive;
            _loaded = false;
            cbControl.SelectedIndex = 3;
            _loaded = true;
        }

        private void ImgWordLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The logo click returns the side pane to its first page.
            _sidepane.ShowFirstPage();
        }
    }
}
