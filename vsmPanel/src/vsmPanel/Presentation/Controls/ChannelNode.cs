using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using vsmPanel.Data;
using Lanrotor.Common.Validation;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Class to hold SchedulingChannel or collision/conflict pseudo channel or series pseudo channel 
    /// </summary>
    internal class ChannelNode
    {
        /// <summary>
        /// The plain channel form; Title reads Channel.Name, so channel must not be null.
        /// </summary>
        public ChannelNode(SchedulingChannel channel)
        {
            this.NodeKind = ChannelNodeKind.Channel;
            this.Channel = channel;
        }
        /// <summary>
        /// The pseudo channel form for collision and series rows; Channel stays null and Title
        /// comes from specialTitle.
        /// </summary>
        public ChannelNode(ChannelNodeKind kind, string specialTitle)
        {
            // A Channel node made this way would have no Channel, and Title would throw.
            Contract.Argument(kind != ChannelNodeKind.Channel, "kind must not be Channel");
            this.NodeKind = kind;
            this.SpecialTitle = specialTitle;
        }
        public ChannelNodeKind NodeKind { get; private set; }
        public SchedulingChannel Channel { get; private set; }
        public string SpecialTitle { get; private set; }

        public string Title
        {
            get
            {
                if (NodeKind == ChannelNodeKind.Channel)
                {
                    return Channel.Name;
                }
                else
                {
                    return SpecialTitle;
                }
            }
        }
        public override string ToString()
        {
            return NodeKind.ToString() + ": " + Title;
        }
    }

    /// <summary>
    /// Given an IEnumerable of SchedulingChannel, 
    /// Returns the List of ChannelNode meant for the leftmost column of the Calendar, 
    /// headed by the Collisions and Series pseudo channels.
    /// </summary>
    internal class ChannelListToChannelNodeListConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IEnumerable<SchedulingChannel> channels)
            {
                // The Collisions and Series pseudo rows always come first, followed by the
                // channels in their given order.
                var result = new List<ChannelNode> { new (ChannelNodeKind.Collisions, "Collisions"), new (ChannelNodeKind.Series, "Series") };
                result.AddRange(from SchedulingChannel channel in channels select new ChannelNode(channel));
                return result;
            }
            // For any other value, including null, the binding target keeps its current value.
            return Binding.DoNothing;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// MultiValueConverter for use with Primary Channel "controls"
    /// Takes two SchedulingChannel values.
    /// Outputs a boolean to indicate if the two are to be considered equal for the purpose of updating the UI.
    /// Outputs Binding.DoNothing if either value is not a SchedulingChannel.
    /// Output could eg. be used to toggle a checkbox with isChecked binding
    ///		  isChecked could represent whether the SchedulingChannel bound to the DataContext of the checkbox is the primary channel of the group
    /// </summary>
    internal class IfPrimaryChannelBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects at least two values; fewer makes the indexing throw rather than return
            // DoNothing.
            if (values[0] is SchedulingChannel schedulingChannel && values[1] is SchedulingChannel primaryChannel)
            {
                // Channels count as equal when their Rsn values match, even if they are different
                // instances.
                return schedulingChannel.Rsn == primaryChannel.Rsn;
            }
            else
            {
                return Binding.DoNothing;
            }
        }
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// This converter calculates the width of the line based on what percent of the scale is passed in as the "parameter"
    /// The percent of the full scale is represented as a double passed in as parameter by the widthMultiplier binding
    /// in CalendarDay.xaml
    /// </summary>
    public class PercentageConverter : IValueConverter
    {
        /// <summary>
        /// This converter multiplies a value by a passed in parameter
        /// value will be the Schedulinghannel.Width property
        /// </summary>
        /// <param name="value">Schedulinghannel.Width</param>
        /// <param name="parameter">widthMultiplier</param>
        /// <returns>the line width to be used in the Rectangle.Width binding in CalendarDay.xaml</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both value and parameter must convert to double; for example a width of 200 with a
            // parameter of 0.25 gives 50.
            return System.Convert.ToDouble(value) * System.Convert.ToDouble(parameter);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

    }

}
