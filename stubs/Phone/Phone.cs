// Stand-in for the phone platform, which does not exist here (no MAUI backend for Linux): it supplies
// the Essentials services, one UI thread with its dispatcher, dialogs and a text screen, starts the app
// through MauiProgram.CreateMauiApp() and creates its window. Used by the console (Program.cs) and the tests.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Camera.MAUI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Switch = Microsoft.Maui.Controls.Switch;

namespace Phone;

public class Phone : IDisposable
{
    class Dialog
    {
        public string Text;
        public Action<string> Answer;
    }

    readonly UiThread m_ui;
    readonly PhoneGeolocation m_gps = new PhoneGeolocation();
    readonly List<Dialog> m_dialogs = new List<Dialog>();
    readonly StringBuilder m_out = new StringBuilder();
    readonly List<Element> m_screen = new List<Element>();
    readonly List<string> m_errors = new List<string>();
    IMauiContext m_context;
    Window m_window;
    InputView m_typed;

    // true: everything printed also goes to the console as it happens
    public bool Echo { get; set; }

    // exceptions that escaped app code on the UI thread
    public IReadOnlyList<string> Errors => m_errors;

    public Phone(string dataDir, IDictionary<string, string> prefs = null, string gps = null)
    {
        Directory.CreateDirectory(dataDir);
        PhonePreferences preferences = new PhonePreferences(Path.Combine(dataDir, "preferences.json"));
        foreach (KeyValuePair<string, string> pref in prefs ?? new Dictionary<string, string>())
            preferences.Set(pref.Key, pref.Value);
        if (gps != null)
            SetPosition(gps);
        SetEssential(typeof(Preferences), "SetDefault", preferences);
        SetEssential(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(dataDir));
        SetEssential(typeof(Geolocation), "SetDefault", m_gps);
        SetEssential(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        SetEssential(typeof(Launcher), "SetDefault", new PhoneLauncher(Print));
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new PhoneFontSizes());
        HttpWatch.Start();
        m_ui = new UiThread(e => Error(e));
        DispatcherProvider.SetCurrent(m_ui);
        m_ui.Invoke(Start);
        Wait();
    }

    static void SetEssential(Type facade, string method, object implementation)
    {
        facade.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { implementation });
    }

    void Start()
    {
        MauiApp mauiApp = MaintenanceLog.MauiProgram.CreateMauiApp();
        ServiceCollection dialogs = new ServiceCollection();
        // No dialog is drawn: these keyed services stand in for the platform's alert, action sheet
        // and prompt, print each dialog and leave its task open until the console answers it.
        dialogs.AddKeyedSingleton("Microsoft.Maui.Controls.DisplayAlert", (Func<Page, AlertArguments, Task<bool>>)Alert);
        dialogs.AddKeyedSingleton("Microsoft.Maui.Controls.DisplayActionSheet", (Func<Page, ActionSheetArguments, Task<string>>)ActionSheet);
        dialogs.AddKeyedSingleton("Microsoft.Maui.Controls.DisplayPrompt", (Func<Page, PromptArguments, Task<string>>)Prompt);
        m_context = new MauiContext(new PhoneServices(dialogs.BuildServiceProvider(), mauiApp.Services));
        IApplication app = mauiApp.Services.GetRequiredService<IApplication>();
        m_window = (Window)app.CreateWindow(new ActivationState(m_context));
        PhoneHandler windowHandler = new PhoneHandler();
        windowHandler.SetMauiContext(m_context);
        m_window.Handler = windowHandler;
        ((Application)app).DescendantAdded += (s, e) => AttachAll(e.Element);
        AttachAll(m_window.Page);
    }

    // every page but a navigation page gets a minimal handler, so that it can show dialogs
    void AttachAll(Element element)
    {
        if (element is Page page && page is not NavigationPage && page.Handler == null)
        {
            PageHandler handler = new PageHandler();
            handler.SetMauiContext(m_context);
            page.Handler = handler;
        }
        if (element is IPageContainer<Page> || element is MultiPage<Page>)
            foreach (Element child in ((IElementController)element).LogicalChildren)
                AttachAll(child);
    }

    Task<bool> Alert(Page page, AlertArguments args)
    {
        TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
        // Unlike a real alert, the answer is free text: "yes" or the accept button's text gives
        // true, and anything else gives false.
        OpenDialog("ALERT " + args.Title + ": " + args.Message + " [" + (args.Accept == null ? "" : args.Accept + "/") + args.Cancel + "]",
            answer => result.TrySetResult(answer == "yes" || answer == args.Accept));
        return result.Task;
    }

    Task<string> ActionSheet(Page page, ActionSheetArguments args)
    {
        TaskCompletionSource<string> result = new TaskCompletionSource<string>();
        // The answer is returned as typed even when it names no button, where a real action sheet
        // gives only a button's text or the cancel text.
        OpenDialog("CHOOSE " + args.Title + ": " + string.Join(" / ", args.Buttons) + " [" + args.Cancel + "]", answer => result.TrySetResult(answer));
        return result.Task;
    }

    Task<string> Prompt(Page page, PromptArguments args)
    {
        TaskCompletionSource<string> result = new TaskCompletionSource<string>();
        // Only "no" cancels, giving null as a cancelled prompt does; any other answer, empty
        // included, comes back as the entered text.
        OpenDialog("PROMPT " + args.Title + ": " + args.Message + " [" + args.Accept + "/" + args.Cancel + "]", answer => result.TrySetResult(answer == "no" ? null : answer));
        return result.Task;
    }

    void OpenDialog(string text, Action<string> answer)
    {
        lock (m_dialogs)
            m_dialogs.Add(new Dialog { Text = text, Answer = answer });
        Print(text);
    }

    void Print(string line)
    {
        lock (m_out)
            m_out.AppendLine(line);
        if (Echo)
            Console.WriteLine(line);
    }

    void Error(Exception e)
    {
        lock (m_errors)
            m_errors.Add(e.ToString());
        Print("ERROR " + e);
    }

    void SetPosition(string gps)
    {
        string[] parts = gps.Split(',');
        m_gps.Position = new Location(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
    }

    // the dialogs that are open, oldest first
    public IReadOnlyList<string> Dialogs
    {
        get
        {
            lock (m_dialogs)
                return m_dialogs.Select(d => d.Text).ToList();
        }
    }

    // Waits until the UI thread has nothing to do, no server call of the app is in flight and no reply
    // waits for a pool thread to go on, or only an open dialog is keeping the app's work from going on
    public void Wait(int timeoutMs = 60000)
    {
        Stopwatch sw = Stopwatch.StartNew();
        int quiet = 0;
        while (sw.ElapsedMilliseconds < timeoutMs)
        {
            bool settled = m_ui.Queued == 0 && HttpWatch.InFlight == 0 && ThreadPool.PendingWorkItemCount == 0;
            bool idle = settled && m_ui.Pending == 0;
            bool waitingForUser = settled && Dialogs.Count > 0;
            quiet = idle || waitingForUser ? quiet + 1 : 0;
            if ((idle && quiet >= 3) || quiet >= 30)
                return;
            Thread.Sleep(10);
        }
        Print("? still busy after " + timeoutMs / 1000 + " s");
    }

    // Runs one console command and answers what it printed: dialogs as they opened, then what changed on the screen
    public string Do(string command)
    {
        lock (m_out)
            m_out.Clear();
        string before = m_ui.Invoke(() => Render());
        string verb = command.Trim().Split(' ')[0];
        string rest = command.Trim().Length > verb.Length ? command.Trim().Substring(verb.Length + 1) : "";
        try
        {
            switch (verb)
            {
                case "show":
                    Print(before.TrimEnd());
                    return Output();
                case "wait":
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "scan":
                    if (!m_ui.Invoke(() => CameraView.Scan(rest)))
                        Print("? no camera that reads codes is open");
                    break;
                case "photo":
                    CameraView.Photograph(Path.GetFullPath(rest));
                    break;
                case "gps":
                    SetPosition(rest);
                    break;
                default:
                    m_ui.Invoke(() => Command(verb, rest));
                    break;
            }
        }
        catch (Exception e)
        {
            Print("? " + (e is TargetInvocationException ? e.InnerException.Message : e.Message));
        }
        Wait();
        string after = m_ui.Invoke(() => Render());
        PrintChanges(before, after);
        return Output();
    }

    string Output()
    {
        lock (m_out)
            return m_out.ToString();
    }

    // the current page as text
    public string Screen() => m_ui.Invoke(() => Render());

    void Answer(string answer)
    {
        Dialog dialog;
        lock (m_dialogs)
        {
            dialog = m_dialogs.LastOrDefault();
            if (dialog != null)
                m_dialogs.Remove(dialog);
        }
        if (dialog == null)
            Print("? no dialog is open");
        else
            m_ui.Invoke(() => dialog.Answer(answer));
    }

    void PrintChanges(string before, string after)
    {
        string[] oldLines = before.Split('\n');
        string[] newLines = after.TrimEnd().Split('\n');
        if (oldLines[0] != newLines[0])
        {
            Print(after.TrimEnd());
            return;
        }
        HashSet<string> old = new HashSet<string>(oldLines.Select(Unnumbered));
        foreach (string line in newLines.Skip(1).Where(l => !old.Contains(Unnumbered(l))))
            Print(line);
    }

    static string Unnumbered(string line) => Regex.Replace(line, "#[0-9]+ ", "");

    void Command(string verb, string rest)
    {
        string target = rest, value = "";
        if (verb == "type" || verb == "pick" || verb == "date" || verb == "time")
        {
            int space = rest.IndexOf(' ');
            target = space < 0 ? rest : rest.Substring(0, space);
            value = space < 0 ? "" : rest.Substring(space + 1);
        }
        switch (verb)
        {
            case "tab":
                TabbedPage tabs = (TabbedPage)m_window.Page;
                tabs.CurrentPage = tabs.Children[int.Parse(rest) - 1];
                return;
            case "back":
                Page modal = m_window.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                    m_window.Navigation.PopModalAsync();
                else
                    CurrentNavigation()?.SendBackButtonPressed();
                return;
            case "enter":
                if (m_typed is Entry entry)
                    entry.SendCompleted();
                else if (m_typed is Editor editor)
                    editor.SendCompleted();
                else
                    Print("? nothing was typed");
                return;
        }
        Element element = Find(target);
        // Only tap, double tap and type are refused on a disabled view; pick, toggle, date and
        // time change it anyway, which no touch on a phone could.
        if ((verb == "tap" || verb == "doubletap" || verb == "type") && element is VisualElement visual && !visual.IsEnabled)
        {
            Print("? " + Describe(element) + " is off");
            return;
        }
        switch (verb)
        {
            case "tap":
                Tap(element, 1);
                break;
            case "doubletap":
                Tap(element, 2);
                break;
            case "type":
                m_typed = (InputView)element;
                // The whole value is set in one step, so TextChanged fires once rather than once a
                // keystroke as a keyboard makes it.
                m_typed.Text = value;
                break;
            case "pick":
                Picker picker = (Picker)element;
                int index = picker.Items.IndexOf(value);
                picker.SelectedIndex = index >= 0 ? index : int.Parse(value);
                break;
            case "toggle":
                if (element is Switch sw)
                    sw.IsToggled = !sw.IsToggled;
                else
                    ((CheckBox)element).IsChecked = !((CheckBox)element).IsChecked;
                break;
            case "date":
                ((DatePicker)element).Date = DateTime.ParseExact(value, "yyyy-MM-dd", null);
                break;
            case "time":
                ((TimePicker)element).Time = TimeSpan.ParseExact(value, @"hh\:mm", null);
                break;
            default:
                Print("? unknown command " + verb);
                break;
        }
    }

    NavigationPage CurrentNavigation()
    {
        Page page = m_window.Page;
        NavigationPage navigation = null;
        while (true)
        {
            if (page is TabbedPage tabs)
                page = tabs.CurrentPage;
            else if (page is NavigationPage nav)
            {
                navigation = nav;
                page = nav.CurrentPage;
            }
            else
                return navigation;
        }
    }

    Page CurrentPage()
    {
        Page page = m_window.Navigation.ModalStack.LastOrDefault() ?? m_window.Page;
        while (true)
        {
            if (page is TabbedPage tabs)
                page = tabs.CurrentPage;
            else if (page is NavigationPage nav)
                page = nav.CurrentPage;
            else
                return page;
        }
    }

    // NAME (a field of the page, as x:Name makes), #n (number on the screen) or the text shown
    Element Find(string target)
    {
        Render();
        if (target.StartsWith("#") && int.TryParse(target.Substring(1), out int number) && number >= 1 && number <= m_screen.Count)
            return m_screen[number - 1];
        Page page = CurrentPage();
        FieldInfo field = page.GetType().GetField(target, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        if (field != null && field.GetValue(page) is Element named && m_screen.Contains(named))
            return named;
        foreach (Element element in m_screen)
            if (Text(element) == target)
                return element;
        throw new InvalidOperationException("no element " + target + " on the screen");
    }

    void Tap(Element element, int taps)
    {
        if (taps == 1 && element is Button button)
        {
            // Raises Clicked and runs the button's command, without the Pressed and Released
            // events a touch would raise first.
            button.SendClicked();
            return;
        }
        if (taps == 1 && element is ImageButton imageButton)
        {
            imageButton.SendClicked();
            return;
        }
        if (taps == 1 && element is CheckBox checkBox)
        {
            checkBox.IsChecked = !checkBox.IsChecked;
            return;
        }
        for (Element e = element; e != null && e is not Page; e = e.Parent)
        {
            if (e is View view)
            {
                TapGestureRecognizer tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired == taps);
                if (tap != null)
                {
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tap, new object[] { view, null });
                    return;
                }
            }
            if (taps == 1 && e is Cell cell && cell.Parent is ListView list)
            {
                list.NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
                return;
            }
        }
        Print("? " + Describe(element) + " does not answer a " + (taps == 1 ? "tap" : "double tap"));
    }

    string Render()
    {
        m_screen.Clear();
        Page page = CurrentPage();
        Dictionary<Element, string> names = new Dictionary<Element, string>();
        foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                names[element] = field.Name;
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("[" + page.GetType().Name + "]" + (string.IsNullOrEmpty(page.Title) ? "" : " " + page.Title));
        foreach (Element child in Children(page))
            Render(child, 0, names, sb);
        return sb.ToString();
    }

    static IEnumerable<Element> Children(Element element)
    {
        IEnumerable<Element> children = ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();
        if (element is not Grid)
            return children;
        // a child covered by a later one in the same cells is not seen; as on a phone, a row or column past the
        // grid's last one is its last one
        Grid grid = (Grid)element;
        List<View> views = children.OfType<View>().Where(v => v.IsVisible).ToList();
        return views.Where((v, i) => !views.Skip(i + 1).Any(later => Cells(grid, later) == Cells(grid, v)))
            .OrderBy(v => Cells(grid, v).Item1).ThenBy(v => Cells(grid, v).Item2);
    }

    static (int, int, int, int) Cells(Grid grid, View v) => (Math.Min(Grid.GetRow(v), Math.Max(grid.RowDefinitions.Count, 1) - 1),
        Math.Min(Grid.GetColumn(v), Math.Max(grid.ColumnDefinitions.Count, 1) - 1), Grid.GetRowSpan(v), Grid.GetColumnSpan(v));

    void Render(Element element, int depth, Dictionary<Element, string> names, StringBuilder sb)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            return;
        bool leaf = element is not Layout && element is not ContentView && element is not ScrollView && element is not Border && element is not ListView;
        bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        if (leaf || tappable || element is ListView)
        {
            m_screen.Add(element);
            string line = new string(' ', depth * 2) + "#" + m_screen.Count + " " + (names.TryGetValue(element, out string name) ? name + " " : "") + Describe(element);
            sb.AppendLine(line);
        }
        if (element is ListView list)
        {
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                if (cell is ViewCell viewCell)
                    Render(viewCell.View, depth + 1, names, sb);
                else
                {
                    m_screen.Add(cell);
                    sb.AppendLine(new string(' ', depth * 2 + 2) + "#" + m_screen.Count + " " + Describe(cell));
                }
            }
            return;
        }
        if (!leaf)
            foreach (Element child in Children(element))
                Render(child, leaf || tappable ? depth + 1 : depth, names, sb);
    }

    static string Text(Element element)
    {
        switch (element)
        {
            case Label label:
                return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            case Button button:
                return button.Text;
            case InputView input:
                return input.Text;
            case Picker picker:
                return picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
            case TextCell textCell:
                return textCell.Text;
            default:
                return null;
        }
    }

    static string Describe(Element element)
    {
        string kind = element.GetType().Name;
        string text = Text(element);
        string detail = "";
        switch (element)
        {
            case Entry entry when entry.IsPassword && text != null:
                text = new string('*', text.Length);
                break;
            case Picker picker:
                detail = " {" + string.Join(" | ", picker.Items) + "}";
                break;
            case DatePicker datePicker:
                text = datePicker.Date?.ToString("yyyy-MM-dd");
                break;
            case TimePicker timePicker:
                text = timePicker.Time?.ToString(@"hh\:mm");
                break;
            case Switch sw:
                text = sw.IsToggled ? "on" : "off";
                break;
            case CheckBox checkBox:
                text = checkBox.IsChecked ? "[x]" : "[ ]";
                break;
            case Image image:
                detail = image.Source is FileImageSource file ? " " + file.File : image.Source != null ? " (picture)" : "";
                break;
            case WebView web:
                text = web.Source is HtmlWebViewSource html ? Regex.Replace(Regex.Replace(html.Html ?? "", "<[^>]*>", " "), "\\s+", " ").Trim() : null;
                break;
            case CameraView camera:
                detail = CameraView.Running == camera ? " (running)" : "";
                break;
        }
        if (element is InputView input && string.IsNullOrEmpty(input.Text) && !string.IsNullOrEmpty(input.Placeholder))
            detail += " (" + input.Placeholder + ")";
        if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            detail += " (tap)";
        // a label's background, where pages mark a row's state with it
        if (element is Label shaded && shaded.BackgroundColor != null && !shaded.BackgroundColor.Equals(Colors.White))
            detail += " (" + (typeof(Colors).GetFields().FirstOrDefault(f => shaded.BackgroundColor.Equals(f.GetValue(null)))?.Name ?? shaded.BackgroundColor.ToArgbHex()) + ")";
        if (element is VisualElement visual && !visual.IsEnabled)
            detail += " [off]";
        return kind + (text == null ? "" : " \"" + text.Replace("\r", "").Replace("\n", "\\n") + "\"") + detail;
    }

    public void Dispose()
    {
        m_ui.Stop();
    }

    // one UI thread: the app's SynchronizationContext, dispatcher and dispatcher provider
    class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        readonly Thread m_thread;
        readonly Action<Exception> m_error;
        int m_queued, m_pending;

        public UiThread(Action<Exception> error)
        {
            m_error = error;
            m_thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            m_thread.Start();
        }

        // actions waiting or running, async void methods of the app not yet finished
        public int Queued => m_queued;
        public int Pending => m_pending;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in m_queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    m_error(e);
                }
                Interlocked.Decrement(ref m_queued);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref m_queued);
            bool added = false;
            try
            {
                added = m_queue.TryAdd(() => d(state));
            }
            catch (InvalidOperationException)
            {
                // the phone was closed (Stop): a late continuation of the app is dropped
            }
            if (!added)
                Interlocked.Decrement(ref m_queued);
        }

        /// <summary>
        /// The base class runs the callback on the caller's thread; here it runs on the UI thread
        /// and the caller blocks until it ends.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        /// <summary>
        /// The base class ignores these two calls; here they count the app's async void methods for
        /// Pending.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref m_pending);
        public override void OperationCompleted() => Interlocked.Decrement(ref m_pending);
        /// <summary>
        /// The base class answers a new, plain context; returning this keeps copies posting to the
        /// UI thread.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == m_thread)
                return func();
            TaskCompletionSource<T> result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            }, null);
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        public void Stop() => m_queue.CompleteAdding();

        public bool IsDispatchRequired => Thread.CurrentThread != m_thread;

        public bool Dispatch(Action action)
        {
            // Answers true even after Stop, when Post drops the action; a MAUI dispatcher answers
            // false when it cannot queue.
            Post(_ => action(), null);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            // The delay runs on a pool timer, not in the UI queue, so until it ends neither Queued
            // nor the pool's pending work count shows the action.
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new UiTimer(this);

        public IDispatcher GetForCurrentThread() => Thread.CurrentThread == m_thread ? this : null;
    }

    class UiTimer : IDispatcherTimer
    {
        readonly IDispatcher m_dispatcher;
        Timer m_timer;

        public UiTimer(IDispatcher dispatcher) { m_dispatcher = dispatcher; }

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => m_timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            m_timer = new Timer(_ => m_dispatcher.Dispatch(() =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            m_timer?.Dispose();
            m_timer = null;
        }
    }

    // the app's services, with the phone's dialogs as keyed services
    class PhoneServices : IKeyedServiceProvider
    {
        readonly IKeyedServiceProvider m_phone;
        readonly IServiceProvider m_app;

        public PhoneServices(IKeyedServiceProvider phone, IServiceProvider app)
        {
            m_phone = phone;
            m_app = app;
        }

        public object GetService(Type serviceType) => m_app.GetService(serviceType);
        public object GetKeyedService(Type serviceType, object serviceKey) => m_phone.GetKeyedService(serviceType, serviceKey) ?? (m_app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
        public object GetRequiredKeyedService(Type serviceType, object serviceKey) => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("no service " + serviceType);
    }

    /// <summary>
    /// Both handlers have empty property mappers and a bare object as their platform view: unlike
    /// MAUI's handlers they map no property and draw nothing.
    /// </summary>
    class PhoneHandler : ElementHandler<IElement, object>
    {
        public PhoneHandler() : base(new PropertyMapper<IElement, PhoneHandler>()) { }
        protected override object CreatePlatformElement() => new object();
    }

    class PageHandler : ViewHandler<IView, object>
    {
        public PageHandler() : base(new PropertyMapper<IView, PageHandler>()) { }
        protected override object CreatePlatformView() => new object();
    }

    // counts the app's HTTP requests in flight
    class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int s_inFlight;
        static bool s_started;

        public static int InFlight => s_inFlight;

        public static void Start()
        {
            if (!s_started)
            {
                s_started = true;
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref s_inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref s_inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
