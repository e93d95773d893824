/*
 * Sets up NLog while the application object is constructed. Info and above go to the console.
 * Debug and above go to a log file named with the start time, so each launch writes its own file.
 */
using NLog;
using System;
using System.Windows;

namespace FendaTo.win
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        public App()
        {
            DateTime currentTime = DateTime.Now;
            string formattedTime = currentTime.ToString("yyyy-MM-dd_HHmmss");


            NLog.LogManager.Setup().LoadConfiguration(builder => {
                builder.ForLogger().FilterMinLevel(NLog.LogLevel.Info).WriteToConsole();
                builder.ForLogger().FilterMinLevel(NLog.LogLevel.Debug).WriteToFile("Log"+ formattedTime + ".txt");
               
            });






        }



    }
}
