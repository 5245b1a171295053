/*
 * The window's main part keeps each wizard choice as a string field, builds every stage view,
 * opens maximized with only the cinematic intro visible, and sends unhandled exceptions to the
 * crash trace. The mood stage reads the chosen music direction and relabels six mood buttons.
 * ConfigureMoodButton builds each button's card, and the card's icon and description come from the
 * button's tag, not its label. A direction must therefore be stored before
 * ConfigureMoodViewForMusicDirection runs, because that method reads it directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows.Threading;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;


namespace BrimeNex
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// The selection fields start as empty strings rather than null, so the Equals calls in
		/// ConfigureMoodViewForMusicDirection can run before any choice exists. An empty direction
		/// falls through to the Action layout.
		/// </summary>
		private string _ausgewaehlteMusikrichtung = string.Empty;
		private string _ausgewaehlteWirkung = string.Empty;
		private string _ausgewaehlteGroesse = string.Empty;
		private string _ausgewaehlteBewegung = string.Empty;
		private string _ausgewaehltesTempo = string.Empty;
		private string _ausgewaehlterBpmBereich = string.Empty;
		private string _ausgewaehlteDichte = string.Empty;
		private string _ausgewaehlteProfiReferenz = string.Empty;

		/// <summary>
		/// Keys are compared case-insensitively, so a lookup with "action" finds the card stored
		/// under "Action".
		/// </summary>
		private readonly Dictionary<string, Border> _professionalReferenceCards = new(StringComparer.OrdinalIgnoreCase);
		private string _renderedResultProfile = string.Empty;
		private string _aiRecommendationDirection = string.Empty;
		/// <summary>
		/// This dictionary, like the cache and plan dictionaries below, uses ordinal
		/// case-insensitive keys, so keys that differ only in case count as one entry.
		/// </summary>
		private readonly Dictionary<string, int> _aiRecommendationChosenPatchIds = new(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, List<OrchestrationPlanItem>> _lastAiRecommendationPlan = new(StringComparer.OrdinalIgnoreCase);
		private List<ScorePatchResult> _lastAiRecommendationPatches = new();
		private string _latestAiAnalysisText = string.Empty;
		private Dictionary<string, List<OrchestrationPlanItem>> _latestOrchestrationPlan = new(StringComparer.OrdinalIgnoreCase);
		private readonly List<string> _libraryScanRoots = new();

		private string _lastNeuindexManifestPath = string.Empty;

		private readonly Dictionary<string, string> _databaseMusicTypeCache =
			new(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Keyed by the TextBlock instance itself. These three maps can hold the original text of
		/// the same element separately for the motion, tempo and density views.
		/// </summary>
		private readonly Dictionary<TextBlock, string> _motionOriginalText =
			new();

		private readonly Dictionary<TextBlock, string> _tempoOriginalText =
			new();

		private readonly Dictionary<TextBlock, string> _densityOriginalText =
			new();

		/// <summary>
		/// InitializeComponent must run first, because the build calls and the visibility lines
		/// below use elements it creates, such as StartView and ResultView.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			InitializeLanguageSelector();

			// The welcome is scheduled only when one of the process arguments equals the flag,
			// compared without case.
			if (Array.Exists(Environment.GetCommandLineArgs(), arg => string.Equals(arg, "--preview-language-welcome", StringComparison.OrdinalIgnoreCase)))
			{
				// The welcome is deferred to ApplicationIdle after Loaded, so the window has
				// finished loading and higher-priority dispatcher work runs first.
				this.Loaded += (_, _) => this.Dispatcher.BeginInvoke(new Action(() =>
				{
					ShowInitialLanguageWelcomeIfNeeded();
				}), DispatcherPriority.ApplicationIdle);
			}

			Icon = new BitmapImage(
				new Uri(
					"pack://application:,,,/Assets/Brand/BrimeNex.ico",
					UriKind.Absolute));

			// The handler is registered on the window for the bubbling Click event, so a click on
			// any descendant button reaches it unless an inner handler has already marked the
			// event handled.
			AddHandler(
				ButtonBase.ClickEvent,
				new RoutedEventHandler(
					delegate(object sender, RoutedEventArgs e)
					{
						Button? ownPathButton = e.OriginalSource as Button;

						if (ownPathButton != null)
						{
							// The `??` fallback keeps the Trim calls below from ever receiving
							// null.
							string ownPathContent =
								Convert.ToString(ownPathButton.Content) ?? string.Empty;

							// A label matches either exactly or by prefix, both without case. For
							// example, "Eigener Weg ›" fails the exact test but passes the prefix
							// test.
							if (ownPathContent.Trim().Equals("Eigener Weg", StringComparison.OrdinalIgnoreCase)
								|| ownPathContent.Trim().StartsWith("EIGENER WEG", StringComparison.OrdinalIgnoreCase))
							{
								MarkOwnPathSelected(ownPathButton);
							}
						}
					}));

			// Because WindowState is set to Maximized below, 1600×900 becomes the restore size.
			// The minimum of 1280×720 limits how small the user can resize the window.
			Width = 1600;
			Height = 900;
			MinWidth = 1280;
			MinHeight = 720;
			MaxWidth = double.PositiveInfinity;
			MaxHeight = double.PositiveInfinity;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			ResizeMode = ResizeMode.CanResize;
			WindowState = WindowState.Maximized;

			// All views are built here, before any visibility is changed, so the collapse steps
			// below act on views that already exist.
			AddForwardNavigationButtons();
			ApplyDecisionStageVisualSystem();
			BuildProfessionalReferenceView();
			BuildModernStartView();
			BuildModernMoodView();
			BuildModernSizeView();
			BuildCinematicIntroView();

			BuildResultWorkspace();

			LoadLibraryScanRoots();

			// The start state shows only the cinematic intro, and every other stage view is
			// collapsed.
			StartView.Visibility = Visibility.Collapsed;
			HideModernStartView();
			ShowCinematicIntroView();
			ActionView.Visibility = Visibility.Collapsed;
			SizeView.Visibility = Visibility.Collapsed;
			MotionView.Visibility = Visibility.Collapsed;
			TempoView.Visibility = Visibility.Collapsed;
			DensityView.Visibility = Visibility.Collapsed;
			ResultView.Visibility = Visibility.Collapsed;

			// These views are fields that a build call may leave unset, so they are checked for
			// null before being collapsed.
			if (_professionalReferenceView != null)
			{
				_professionalReferenceView.Visibility = Visibility.Collapsed;
			}

			if (_modernSizeView != null)
			{
				_modernSizeView.Visibility = Visibility.Collapsed;
			}

			PreviewKeyDown += MainWindow_PreviewKeyDown;

			// This trace is written before the global handlers are attached, so an exception
			// thrown earlier in the constructor is not logged by them.
			WriteCrashTrace("MainWindow Konstruktor abgeschlossen.");

			// Application.Current is null when no WPF Application is running, so this guard skips
			// the handler. The handler only logs: it does not set Handled, so the default
			// exception behaviour continues.
			if (Application.Current != null)
			{
				Application.Current.DispatcherUnhandledException += (_, ex) =>
				{
					WriteCrashTrace("DispatcherUnhandledException: " + ex.Exception.ToString());
				};
			}

			AppDomain.CurrentDomain.UnhandledException += (_, ex) =>
			{
				// ExceptionObject is typed as object, so a missing value is written as "<null>"
				// instead of failing the concatenation.
				WriteCrashTrace("AppDomain UnhandledException: " + (ex.ExceptionObject?.ToString() ?? "<null>"));
			};

			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, ex) =>
			{
				// The exception is only logged; SetObserved is not called.
				WriteCrashTrace("TaskScheduler UnobservedTaskException: " + ex.Exception.ToString());
			};
		}

		private void FutureMusicDirectionButton_Click(object sender, RoutedEventArgs e)
		{
			Button? button = sender as Button;

			// The text comes from the clicked button's Tag. If the sender is not a Button or has
			// no Tag, the generic wording is used instead.
			string direction =
				button == null
					? "Diese Musikrichtung"
					: (button.Tag?.ToString() ?? "Diese Musikrichtung");

			MessageBox.Show(
				direction +
				" ist bereits als Bereich vorgesehen.\n\n" +
				"Die Anwenderlogik wird als nächste Sektion aufgebaut. " +
				"ACTION bleibt bis dahin vollständig aktiv.",
				"BrimeNex",
				MessageBoxButton.OK,
				MessageBoxImage.Information
			);
		}

		/// <summary>
		/// The directions are checked in a fixed order: Fantasy, Documentary, Mystery, Historisch,
		/// Drama. The first match configures the view and returns, and any other value, including
		/// empty, gets the Action layout. The second argument is an internal mood tag reused across
		/// directions. For example, Fantasy's "TRIUMPHAL" card carries the "Aggressiv" tag, so it
		/// shows the aggressive icon and description.
		/// </summary>
		private void ConfigureMoodViewForMusicDirection()
		{
			bool isHistorical =
				_ausgewaehlteMusikrichtung.Equals("Historisch", StringComparison.OrdinalIgnoreCase);

			bool isFantasy =
				_ausgewaehlteMusikrichtung.Equals("Fantasy", StringComparison.OrdinalIgnoreCase);

			bool isDocumentary =
				_ausgewaehlteMusikrichtung.Equals("Documentary", StringComparison.OrdinalIgnoreCase);

			bool isMystery =
				_ausgewaehlteMusikrichtung.Equals("Mystery", StringComparison.OrdinalIgnoreCase);

			bool isDrama =
				_ausgewaehlteMusikrichtung.Equals("Drama", StringComparison.OrdinalIgnoreCase);

			if (isFantasy)
			{
				txtMoodPageTitle.Text =
					MoodTranslate("Welche Wirkung soll deine Fantasy-Musik haben?");

				ConfigureMoodButton(btnMood1, "MAGISCH", "Emotional", true);
				ConfigureMoodButton(btnMood2, "ABENTEUERLICH", "Heroisch", true);
				ConfigureMoodButton(btnMood3, "MYSTISCH", "Spannend", true);
				ConfigureMoodButton(btnMood4, "DÜSTER", "Düster", true);
				ConfigureMoodButton(btnMood5, "BEDROHLICH", "Bedrohlich", true);
				ConfigureMoodButton(btnMood6, "TRIUMPHAL", "Aggressiv", true);

				return;
			}

			if (isDocumentary)
			{
				txtMoodPageTitle.Text =
					MoodTranslate("Welche Wirkung soll deine Documentary-Musik haben?");

				ConfigureMoodButton(btnMood1, "AUTHENTISCH", "Emotional", true);
				ConfigureMoodButton(btnMood2, "ERZÄHLEND", "Spannend", true);
				ConfigureMoodButton(btnMood3, "ERHABEN", "Heroisch", true);
				ConfigureMoodButton(btnMood4, "DÜSTER / ERNST", "Düster", true);
				ConfigureMoodButton(btnMood5, "DRAMATISCH", "Aggressiv", true);
				ConfigureMoodButton(btnMood6, "BEDROHLICH", "Bedrohlich", true);

				return;
			}

			if (isMystery)
			{
				txtMoodPageTitle.Text =
					MoodTranslate("Welche Wirkung soll deine Mystery-Musik haben?");

				ConfigureMoodButton(btnMood1, "RÄTSELHAFT", "Spannend", true);
				ConfigureMoodButton(btnMood2, "DÜSTER", "Düster", true);
				ConfigureMoodButton(btnMood3, "UNHEIMLICH", "Bedrohlich", true);
				ConfigureMoodButton(btnMood4, "EMOTIONAL", "Emotional", true);
				ConfigureMoodButton(btnMood5, "DRÄNGEND", "Aggressiv", true);
				ConfigureMoodButton(btnMood6, "ERHABEN / MYSTISCH", "Heroisch", true);

				return;
			}

			if (isHistorical)
			{
				txtMoodPageTitle.Text =
					MoodTranslate("Welche Wirkung soll deine historische Musik haben?");

				ConfigureMoodButton(btnMood1, "ERHABEN", "Heroisch", true);
				ConfigureMoodButton(btnMood2, "FEIERLICH", "Emotional", true);
				ConfigureMoodButton(btnMood3, "KRIEGERISCH", "Aggressiv", true);
				ConfigureMoodButton(btnMood4, "DÜSTER", "Düster", true);
				// The "Triumphierend" tag matches no keyword in GetMoodDescription or
				// CreateMoodIconCanvas, so this card shows the generic description and the default
				// circle icon.
				ConfigureMoodButton(btnMood5, "TRIUMPHAL", "Triumphierend", true);
				ConfigureMoodButton(btnMood6, "SPANNUNGSVOLL", "Spannend", true);

				return;
			}

			if (isDrama)
			{
				txtMoodPageTitle.Text =
					MoodTranslate("Welche Wirkung soll deine Drama-Musik haben?");

				ConfigureMoodButton(btnMood1, "HEROISCH", "Heroisch", true);
				ConfigureMoodButton(btnMood2, "EMOTIONAL", "Emotional", true);
				ConfigureMoodButton(btnMood3, "AGGRESSIV", "Aggressiv", true);
				ConfigureMoodButton(btnMood4, "DÜSTER", "Düster", true);
				// Drama shows only four cards. Buttons 5 and 6 are collapsed with empty tags,
				// which would resolve to the fallback description and icon.
				ConfigureMoodButton(btnMood5, string.Empty, string.Empty, false);
				ConfigureMoodButton(btnMood6, string.Empty, string.Empty, false);

				return;
			}

			txtMoodPageTitle.Text =
				MoodTranslate("Welche Wirkung soll deine Action-Musik haben?");

			ConfigureMoodButton(btnMood1, "HEROISCH", "Heroisch", true);
			ConfigureMoodButton(btnMood2, "BEDROHLICH", "Bedrohlich", true);
			ConfigureMoodButton(btnMood3, "AGGRESSIV", "Aggressiv", true);
			ConfigureMoodButton(btnMood4, "SPANNEND", "Spannend", true);
			ConfigureMoodButton(btnMood5, "DÜSTER", "Düster", true);
			ConfigureMoodButton(btnMood6, "TRIUMPHIEREND", "Triumphierend", true);
		}

		/// <summary>
		/// Each call replaces the button's whole Content with a newly built card, so calling it
		/// again for a different direction leaves no trace of the previous card. The Tag is set
		/// before the card is built.
		/// </summary>
		private void ConfigureMoodButton(
			Button button,
			string content,
			string tag,
			bool visible)
		{
			button.Tag = tag;
			button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

			// The card is a three-column grid: a fixed 82 px column for the badge, a star column
			// for the text that takes the remaining width, and a fixed 34 px column for the arrow.
			Grid root = new Grid();
			root.Tag = "MoodCard88";
			root.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(82)
			});

			root.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});

			root.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(34)
			});

			// The corner radius of 29 is half of the 58 px size, which makes the badge a full
			// circle.
			System.Windows.Controls.Border badge = new System.Windows.Controls.Border
			{
				Width = 58,
				Height = 58,
				CornerRadius = new CornerRadius(29),
				BorderBrush = new SolidColorBrush(
					Color.FromRgb(0, 169, 230)),
				BorderThickness = new Thickness(1.2),
				Background = new SolidColorBrush(
					Color.FromRgb(31, 38, 44)),
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};

			// The icon is chosen from the tag, not from the visible label.
			badge.Child = CreateMoodIconCanvas(tag);

			Grid.SetColumn(badge, 0);
			root.Children.Add(badge);

			StackPanel textPanel = new StackPanel();
			textPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			textPanel.Margin = new Thickness(2, 0, 10, 0);

			// Only the label passes through MoodTranslate here. The description is already
			// translated inside GetMoodDescription.
			textPanel.Children.Add(new TextBlock
			{
				Text = MoodTranslate(content),
				FontSize = 16,
				FontWeight = FontWeights.SemiBold,
				Foreground = Brushes.White,
				Margin = new Thickness(0, 0, 0, 5)
			});

			// MaxWidth together with wrapping keeps long descriptions to about 350 px, so they do
			// not push into the arrow column.
			textPanel.Children.Add(new TextBlock
			{
				Text = GetMoodDescription(tag),
				FontSize = 11.5,
				Foreground = new SolidColorBrush(
					Color.FromRgb(190, 197, 203)),
				TextWrapping = TextWrapping.Wrap,
				MaxWidth = 350
			});

			Grid.SetColumn(textPanel, 1);
			root.Children.Add(textPanel);

			TextBlock arrow = new TextBlock
			{
				Text = "›",
				FontSize = 30,
				FontWeight = FontWeights.Light,
				Foreground = Brushes.DeepSkyBlue,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};

			Grid.SetColumn(arrow, 2);
			root.Children.Add(arrow);

			button.Content = root;
		}

		/// <summary>
		/// The tag is trimmed and lower-cased invariantly, then tested by substring in a fixed
		/// order, and the first hit wins. For example, "Heroisch" becomes "heroisch", which
		/// contains "hero". A null tag becomes empty and reaches the fallback text.
		/// </summary>
		private string GetMoodDescription(string tag)
		{
			string mood = (tag ?? string.Empty).Trim().ToLowerInvariant();

			if (mood.Contains("hero"))
				return MoodTranslate("Größe, Aufbruch und Mut · kraftvolle, strahlende Orchesterfarben.");

			if (mood.Contains("bedroh"))
				return MoodTranslate("Unheilvolle Spannung und Gefahr · tiefe, dunkle Klangfarben.");

			if (mood.Contains("aggress"))
				return MoodTranslate("Wucht, Druck und kompromisslose Energie · treibt konsequent nach vorn.");

			if (mood.Contains("spann"))
				return MoodTranslate("Aufbau von Spannung und Nervenkitzel · unvorhersehbar und fesselnd.");

			// ToLowerInvariant turns "Düster" into "düster", so this test, umlaut included,
			// matches that tag.
			if (mood.Contains("düster"))
				return MoodTranslate("Schwere, Schatten und dunkle Harmonik · tiefe Streicher und Klangflächen.");

			if (mood.Contains("emotion"))
				return MoodTranslate("Nähe, Gefühl und Entwicklung · warme Farben und ausdrucksstarke Bögen.");

			return MoodTranslate("Klangcharakter und musikalische Wirkung gezielt formen.");
		}

		/// <summary>
		/// The icon uses the same kind of substring matching as GetMoodDescription, but "bedroh"
		/// and "düster" share one zigzag icon. "Emotion" tags and unmatched tags both get the
		/// default circles.
		/// </summary>
		private static Canvas CreateMoodIconCanvas(string tag)
		{
			Canvas canvas = new Canvas();
			canvas.Width = 46;
			canvas.Height = 46;
			// Turning off hit testing lets clicks on the icon fall through to the button
			// underneath.
			canvas.IsHitTestVisible = false;

			// Strokes alternate between the bright accent and the muted secondary brush to give
			// the shapes depth.
			Brush accent = Brushes.DeepSkyBlue;
			Brush secondaryAccent = new SolidColorBrush(Color.FromRgb(105, 125, 139));
			string mood = (tag ?? string.Empty).Trim().ToLowerInvariant();

			if (mood.Contains("hero"))
			{
				AddSignatureLine(canvas, 23, 7, 23, 36, accent, 2.4);
				AddSignatureLine(canvas, 15, 16, 31, 16, accent, 2.0);
				AddSignatureLine(canvas, 23, 36, 18, 29, accent, 2.0);
				AddSignatureLine(canvas, 23, 36, 28, 29, accent, 2.0);
				AddSignatureCircle(canvas, 19, 3, 8, secondaryAccent, 1.2);
				return canvas;
			}

			if (mood.Contains("bedroh") || mood.Contains("düster"))
			{
				AddSignatureLine(canvas, 9, 31, 17, 18, secondaryAccent, 1.8);
				AddSignatureLine(canvas, 17, 18, 24, 27, accent, 2.0);
				AddSignatureLine(canvas, 24, 27, 31, 14, secondaryAccent, 1.8);
				AddSignatureLine(canvas, 31, 14, 38, 31, accent, 2.0);
				return canvas;
			}

			if (mood.Contains("aggress"))
			{
				AddSignatureLine(canvas, 9, 35, 19, 10, accent, 2.6);
				AddSignatureLine(canvas, 18, 35, 28, 10, accent, 2.6);
				AddSignatureLine(canvas, 27, 35, 37, 10, secondaryAccent, 2.0);
				return canvas;
			}

			if (mood.Contains("spann"))
			{
				AddSignatureCircle(canvas, 8, 8, 30, secondaryAccent, 1.0);
				AddSignatureCircle(canvas, 14, 14, 18, secondaryAccent, 1.0);
				AddSignatureCircle(canvas, 20, 20, 6, accent, 1.8);
				AddSignatureLine(canvas, 23, 5, 23, 41, secondaryAccent, 0.8);
				AddSignatureLine(canvas, 5, 23, 41, 23, secondaryAccent, 0.8);
				return canvas;
			}

			// This fallback covers every tag that matched none of the branches above, including
			// "emotional", "triumphierend" and empty tags.
			AddSignatureCircle(canvas, 12, 12, 22, secondaryAccent, 1.2);
			AddSignatureCircle(canvas, 18, 18, 10, accent, 1.8);
			return canvas;
		}
	}
}
