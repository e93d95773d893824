/*
 * A view model that raises PropertyChanged, by property name, for a clock text and its visibility,
 * a heartbeat status line and a list of message entries. Each scalar setter raises the event only
 * when the new value differs from the stored one. The collection setter raises it on every
 * assignment. The event names are string literals, so renaming a property without updating its
 * literal stops the notification for that property.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace JalveVo.win.Model
{
    /// <summary>
    /// A plain entry with no change notification, so editing an entry that is already shown does
    /// not refresh the view.
    /// </summary>
    public class MessageInfo
    {
        /// <summary>
        /// 昵称
        /// </summary>
        public string NikeName { get; set; }

        public string Content { get; set; }


    }



    public class MainViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// ObservableCollection reports adds and removes on its own, separately from
        /// PropertyChanged.
        /// </summary>
        ObservableCollection<MessageInfo> myObservableCollection = new ObservableCollection<MessageInfo>();




      


        public Visibility Clocklayout
        {
            get
            {
                return clockLayout;
            }
            set
            {
                if (value != this.clockLayout)
                {
                    this.clockLayout = value;

                    this.OnPropertyChanged("Clocklayout");
                }
            }
        }



        private string heartbeatStatus = "";


        public string ClockTime
        {
            get
            {
                return textTime;
            }
            set
            {
                if (value != this.textTime)
                {
                    this.textTime = value;

                    this.OnPropertyChanged("ClockTime");

                }

            }
        }


        public string HeartbeatStatus
        {
            get
            {
                return heartbeatStatus;
            }
            set
            {
                if (value != this.heartbeatStatus)
                {
                    this.heartbeatStatus = value;

                    this.OnPropertyChanged("HeartbeatStatus");


                }


            }
        }



        public void UpdateHeartbeatStatus(string title)
        {
            HeartbeatStatus = title;
        }




            public void UpdateHeartbeatStatus(bool isAlive)
        {
            // Example: true at 14:05:09 gives "Alive - 14:05:09". Two calls with the same flag
            // within one second give the same string, so no event is raised for the second.
            HeartbeatStatus = $"{(isAlive ? "Alive" : "Dead")} - {DateTime.Now:HH:mm:ss}";
        }



        /// <summary>
        /// /已经发送的list
        /// </summary>
        public ObservableCollection<MessageInfo> ListBoxItemCollection
        {
            get
            {
                return myObservableCollection;
            }
            set
            {
                // Assigning the same instance again still raises the event.
                this.myObservableCollection = value;
                this.OnPropertyChanged("ListBoxItemCollection");
            }
        }



        string textTime = "";

        /// <summary>
        /// Hidden keeps the element's layout space while it is invisible, unlike Collapsed.
        /// </summary>
        Visibility clockLayout = Visibility.Hidden;







        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The ?. skips the call when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
