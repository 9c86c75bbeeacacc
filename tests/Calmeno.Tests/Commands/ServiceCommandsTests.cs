using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.ViewModel.Service;
using Calmeno.Log;
using Calmeno.Stubs.ServicesServer;
using Xunit;

namespace Calmeno.Tests.Commands
{
    /// <summary>
    /// The Service commands against the services server stand-in on loopback. The commands apply the
    /// answers on ServiceData's Dispatcher; without a window, a thread running Dispatcher.Run serves.
    /// </summary>
    // These tests point XDG_CONFIG_HOME at their own folder: they must not run at the same time.
    [Collection("Settings file")]
    public class ServiceCommandsTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly ServicesServer _server;
        // Mono's Dispatcher.Run runs once per process, so one dispatcher thread serves every test.
        private static readonly Dispatcher Answers = StartDispatcher();
        private readonly ServiceData _data;

        public ServiceCommandsTests()
        {
            // GetUserInfo reads the editor's settings file, which Mono puts under XDG_CONFIG_HOME; with
            // SavePwd off each login hashes the password it is given.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            SettingsProject.Instance.SavePwd = false;

            // The commands close each answer once read; the raised limit leaves room to spare.
            ServicePointManager.DefaultConnectionLimit = 20;
            var prefix = Loopback.FreePrefix();
            _server = new ServicesServer(prefix, XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml")));
            _server.Start();
            Calmeno.Editor.ViewModel.Properties.Settings.Default["ServicesServer"] = prefix;

            _data = new ServiceData(Answers);
        }

        private static Dispatcher StartDispatcher()
        {
            Dispatcher dispatcher = null;
            using (var started = new ManualResetEventSlim())
            {
                new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                }) { IsBackground = true }.Start();
                started.Wait();
            }
            return dispatcher;
        }

        public void Dispose()
        {
            _server.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
        }

        /// <summary>
        /// Executes the command and waits until its answer has been applied.
        /// </summary>
        private void Run(ICommand command, object parameter)
        {
            using (var done = new ManualResetEventSlim())
            {
                PropertyChangedEventHandler completed = (s, e) =>
                {
                    if (e.PropertyName == "IsRequestCompleted" && _data.IsRequestCompleted)
                        done.Set();
                };
                _data.PropertyChanged += completed;
                command.Execute(parameter);
                Assert.True(done.Wait(20000), "no answer");
                _data.PropertyChanged -= completed;
            }
        }

        private void LogIn(string password)
        {
            _data.Login = "demo";
            _data.Password = password;
            Run(new GetUserInfo(), null);
        }

        /// <summary>
        /// Reloads the types and the user's services from the server, as the services panel does after
        /// logging in, and gives the link type.
        /// </summary>
        private ServiceType ReloadLinkType()
        {
            Run(new GetServiceTypes(), null);
            Run(new GetServices(), null);
            return _data.ServiceTypes.Single(x => x.Type == "link");
        }

        [Fact]
        public void LogInChecksThePassword()
        {
            LogIn("wrong");
            Assert.False(_data.IsOpenService);
            Assert.Equal("Wrong login or password", _data.ErrorString);

            LogIn("demo");
            Assert.True(_data.IsOpenService);
            Assert.Equal("", _data.ErrorString);
            Assert.Equal("Demo User", _data.UserName);
        }

        [Fact]
        public void AnUnreachableServerCompletesWithItsErrorOnTheDispatcher()
        {
            Calmeno.Editor.ViewModel.Properties.Settings.Default["ServicesServer"] = Loopback.FreePrefix();
            string error = null;
            var onDispatcher = false;
            _data.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsRequestCompleted" && _data.IsRequestCompleted)
                {
                    error = _data.ErrorString;
                    onDispatcher = Answers.CheckAccess();
                }
            };
            Run(new GetServiceTypes(), null);
            Assert.Equal("Service temporarily unavailable", error);
            Assert.True(onDispatcher);
        }

        [Fact]
        public void AServiceNameWithMarkupCharactersIsSentAsText()
        {
            LogIn("demo");
            Run(new GetServiceTypes(), null);
            Run(new GetEditServiceForm(), "link");
            _data.CurrentService.Name = "Tom & Jerry <b>";
            Run(new EditService(), null);
            Assert.Equal("", _data.ErrorString);
            Assert.Equal("Tom & Jerry <b>", Assert.Single(ReloadLinkType().Services).Name);
        }

        [Fact]
        public void EachAnswerReleasesItsConnection()
        {
            var prefix = (string)Calmeno.Editor.ViewModel.Properties.Settings.Default["ServicesServer"];
            ServicePointManager.FindServicePoint(new Uri(prefix)).ConnectionLimit = 1;
            LogIn("demo");
            Run(new GetServiceTypes(), null);
            Assert.Equal(3, _data.ServiceTypes.Count);
        }

        [Fact]
        public void LoggingOutAnnouncesTheEmptiedLists()
        {
            LogIn("demo");
            Run(new GetServiceTypes(), null);
            int? typesLeft = null;
            EventHandler refreshed = (s, e) => typesLeft = _data.ServiceTypes.Count;
            ServiceData.RefreshServiceChanged += refreshed;
            _data.Clear();
            ServiceData.RefreshServiceChanged -= refreshed;
            Assert.Equal(0, typesLeft);
        }

        [Fact]
        public void ServicesAreListedCreatedEditedAndDeleted()
        {
            LogIn("demo");
            Run(new GetServiceTypes(), null);
            Assert.Equal(new[] { "Link", "Poll", "Picture" }, _data.ServiceTypes.Select(x => x.Name).ToArray());
            Assert.Equal(AccessTypes.Forbidden, _data.ServiceTypes[1].Access);
            Assert.True(_data.IsNeedGetServiceList);

            Run(new GetEditServiceForm(), "link");
            _data.CurrentService.Name = "Home page";
            Run(new EditService(), null);
            Assert.Equal("", _data.ErrorString);
            var service = Assert.Single(ReloadLinkType().Services);
            Assert.Equal("Home page", service.Name);
            // The address a popup or sidebar gets for the service: the server answers it with the service's page.
            Assert.Contains("Home page", new WebClient().DownloadString(service.LinkService));

            Run(new GetEditServiceForm(), service);
            _data.CurrentService.Name = "Start page";
            Run(new EditService(), null);
            Assert.Equal("Start page", service.Name);
            service = Assert.Single(ReloadLinkType().Services);
            Assert.Equal("Start page", service.Name);

            Run(new DeleteService(), service);
            Assert.Empty(_data.ServiceTypes.Single(x => x.Type == "link").Services);
            Assert.Empty(ReloadLinkType().Services);
        }
    }
}
