/*
 * Builds the help content as a dictionary from question text to the WPF elements that make up each
 * answer. The constructor fills FaqList by calling builder methods in turn. Each builder creates
 * its TextBlock and Image elements, collects them in display order and adds one entry under its
 * question. Because the elements are created in the constructor, a Faqs instance has to be made on
 * a thread that can own WPF objects, and its elements are tied to that thread. Readers of FaqList
 * get these exact element instances, not copies.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyvoVel.Faq
{
    internal class Faqs
    {
        /// <summary>
        /// Keys are the question strings and must be unique, because every builder uses
        /// Dictionary.Add, which throws ArgumentException on a repeated key. Values hold elements
        /// in display order, typed as object so TextBlock and Image can share one list. A WPF
        /// element can have only one parent, so one entry's elements cannot sit in two containers
        /// at once.
        /// </summary>
        public Dictionary<string, List<object>> FaqList = new Dictionary<string, List<object>>();
        /// <summary>
        /// The order of these calls is the order entries are added. Calling any builder twice on
        /// one instance, or adding a builder whose question is already present, throws from
        /// Dictionary.Add.
        /// </summary>
        public Faqs()
        {
            // Add methods to call during initialisation.
            CannotSeeAnyDevices();  // No devices shown after scan
            NotSendingUDP();        // UDP Checksum
            CannotSeeDeviceAfterProvision();
        }
        /// <summary>
        /// Adds one entry keyed by the scanning question, holding a single text block styled like
        /// the other answer paragraphs.
        /// </summary>
        private void HowToScan()
        {
            List<object> loElements = new List<object>();
            TextBlock loElement1 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "" };
            loElements.Add(loElement1);
            FaqList.Add("How do I find smart screens or door entry panels which have been connected to the network?", loElements);
        }
        /// <summary>
        /// Same shape as HowToScan, keyed by the firmware upgrade question instead.
        /// </summary>
        private void HowToUpgrade()
        {
            List<object> loElements = new List<object>();
            TextBlock loElement1 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "" };
            loElements.Add(loElement1);
            FaqList.Add("How do I upgrade the firmware for a smart screen or door entry panel?", loElements);
        }
        private void CannotSeeAnyDevices()
        {
            List<object> loElements = new List<object>();
            // Every answer paragraph uses the same styling: a 10-unit margin, size 12, white text,
            // wrapping and left alignment. A new paragraph should copy these settings to match the
            // rest.
            TextBlock loElement1 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>This</b> can be attributed to a few possible scenarios." };
            TextBlock loElement2 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Scenario 1:</b> The local PC is not connected to a network." };
            TextBlock loElement3 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Scenario 2:</b> The network does not contain any from of routing such as switches or routers." };
            TextBlock loElement4 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Scenario 3:</b> Local PC is connected to a network but the routing prevents network traffic from communicating. Example: Ports or subnet" };
            TextBlock loElement5 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Scenario 4:</b> The use of a 3rd party network drivers or sniffing tools are installed on the local PC. It is recommended that such drivers or tools be uninstalled or disabled." };

            // List order is display order, so the introduction comes first and the four scenarios
            // follow it.
            loElements.Add(loElement1);
            loElements.Add(loElement2);
            loElements.Add(loElement3);
            loElements.Add(loElement4);
            loElements.Add(loElement5);
            FaqList.Add("I cannot see any devices when performing a scan.", loElements);
        }

        /// <summary>
        /// Builds the longest answer: 14 elements, nine text blocks and five screenshots, walking
        /// through turning off UDP Checksum Offload (IPV4) on the network adapter.
        /// </summary>
        private void NotSendingUDP()
        {
            List<object> loElements = new List<object>();
            TextBlock loElement1 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "A potential limitation exists with some network adapters that blocks information being sent out in large quantities. The resolution for this is to disable the UDP Checksum Offload (IPV4) from the primary network adapter used." };
            TextBlock loElement2 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Step 1:</b> Open the Run dialogue window from the Start Menu, type the following command 'ncpa.cpl' into the text box and click OK." };
            // Unlike the other blocks, this one carries a Tag dictionary with canClick and process
            // entries and a DeepSkyBlue foreground. Both Tag values are strings, so a check for
            // canClick must compare against the text "true", not a bool.
            TextBlock loElement3 = new TextBlock() { Tag = new Dictionary<string, string>() { {"canClick", "true" },
                {"process", "ncpa.cpl" } }, Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.DeepSkyBlue), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "Or Click Here to open the Network Connections Window." };
            // Screenshots are 380 units wide, with 5 units above, 10 below and no side margin,
            // unlike the text blocks. Each URI names its image by relative path with spaces
            // included, so renaming or moving an image means changing the string here.
            Image loElement4 = new Image() { Margin = new Thickness(0d, 5d, 0d, 10d), Width = 380d, Source = new BitmapImage(new Uri(@"/Faq/Images/Run Window Network Adapter.png", UriKind.RelativeOrAbsolute)) };

            TextBlock loElement5 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "The Network Connections window will open and list all network adapters on the local machine." };
            Image loElement6 = new Image() { Margin = new Thickness(0d, 5d, 0d, 10d), Width = 380d, Source = new BitmapImage(new Uri(@"/Faq/Images/Network Connections_01.png", UriKind.RelativeOrAbsolute)) };
             // Right Click properties
            TextBlock loElement7 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Step 2:</b> Right click on the primary adapter used to connect to the local area network (LAN) and click properties."};
            Image loElement8 = new Image() { Margin = new Thickness(0d, 5d, 0d, 10d), Width = 380d, Source = new BitmapImage(new Uri(@"/Faq/Images/Network Connections_02.png", UriKind.RelativeOrAbsolute)) };

            TextBlock loElement9 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "The adapter's properties window will open." };
            Image loElement10 = new Image() { Margin = new Thickness(0d, 5d, 0d, 10d), Width = 380d, Source = new BitmapImage(new Uri(@"/Faq/Images/Network Connections_03.png", UriKind.RelativeOrAbsolute)) };
            // Click Configure
            TextBlock loElement11 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Step 3:</b> Click on configure to change the advanced properties for this device." };
            TextBlock loElement12 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "The adapter's properties window will open." };
            Image loElement13 = new Image() { Margin = new Thickness(0d, 5d, 0d, 10d), Width = 380d, Source = new BitmapImage(new Uri(@"/Faq/Images/Network Connections_04.png", UriKind.RelativeOrAbsolute)) };

            TextBlock loElement14 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "<b>Step 4:</b> On the advanced tab scroll down to UDP Checksum Offload (IPV4) and change to value to disabled." };

            // Elements are added in numeric order, 1 to 14, so each screenshot follows the text
            // that introduces it. A new step needs its Add calls placed at the matching point in
            // this sequence.
            loElements.Add(loElement1);

            loElements.Add(loElement2);
            loElements.Add(loElement3);
            loElements.Add(loElement4);

            loElements.Add(loElement5);
            loElements.Add(loElement6);
            loElements.Add(loElement7);
            loElements.Add(loElement8);

            loElements.Add(loElement9);
            loElements.Add(loElement10);
            loElements.Add(loElement11);
            loElements.Add(loElement12);
            loElements.Add(loElement13);

            loElements.Add(loElement14);

            // The question text is also the dictionary key, so rewording it changes the key that
            // any lookup by question must use.
            FaqList.Add("When provisioning smart screens or door entry panels, the settings pushed are not reflected on any units.", loElements);
        }
        private void CannotSeeDeviceAfterProvision()
        {
            List<object> loElements = new List<object>();
            // A one-paragraph answer using the common paragraph styling.
            TextBlock loElement1 = new TextBlock() { Margin = new Thickness(10d), FontSize = 12d, Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Text = "If a smart screen or door entry panel has had a change of network settings after a provision, then the device may still be trying to negotiate its network configurations with a switch/router. Please give the device ample time to configure these settings, before trying to scan or provision new settings." };

            loElements.Add(loElement1);
            // Added last, because the constructor calls this builder third.
            FaqList.Add("After provisioning a smart screen or door entry panel the device does not show up in the scan list.", loElements);
        }
    }
}
