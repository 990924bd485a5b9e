// log4net reads its settings from App.Agent.exe.config.
[assembly: log4net.Config.XmlConfigurator]
