/*
 * Supplies a fixed, multi-version release-notes text and a version-stamped heading for a view that
 * displays them. The constructor builds the text once by calling ReadReleaseNotes, which joins
 * hard-coded Markdown-style blocks with a separator line. It stores the result through the
 * ReleaseNotes setter, so bound views are told of the change through PropertyChanged. Title and
 * Version are recomputed on every read from the executing assembly's version number. Nothing in
 * this class changes the text after construction, and both navigation hooks are empty.
 */
using System.ComponentModel;
using Datasuite.Models;
using System.Reflection;

namespace Datasuite.ViewModels
{
    /// <summary>
    /// View model for the release-notes page. It carries no dependencies and can be created with
    /// the parameterless constructor alone.
    /// </summary>
    public class ReleaseNotesViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for ReleaseNotes. It stays null until the constructor assigns the built
        /// text.
        /// </summary>
        private string releaseNotes;

        public ReleaseNotesViewModel()
        {
            // Assigning through the property rather than the field runs the equality check and
            // raises PropertyChanged. No handler can be attached yet during construction, so that
            // first notification reaches nobody; bindings read the value when they attach instead.
            ReleaseNotes = ReadReleaseNotes();
        }

        public string ReleaseNotes
        {
            get => releaseNotes;
            set
            {
                // The static string.Equals accepts null on either side and treats two nulls as
                // equal. Assigning the same text again, or null while the field is still null,
                // therefore returns early without a notification, which avoids a needless
                // re-render of a long text.
                if (string.Equals(releaseNotes, value))
                    return;
                releaseNotes = value;
                // nameof keeps the event's property name in step with the property if it is ever
                // renamed. A misspelt name would leave bindings to ReleaseNotes silently stale.
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(ReleaseNotes)));
            }
        }
        public string Title => $@"Release notes: {Assembly.GetExecutingAssembly().GetName().Version} (English only)";

        /// <summary>
        /// Classifies this page under the Other category, as StartViewModel also does.
        /// </summary>
        public ViewModelType ViewModelType => ViewModelType.Other;

        /// <summary>
        /// Built the same way as Title, from the assembly version at the time of each read, and
        /// yields the same text.
        /// </summary>
        public string Version => $@"Release notes: {Assembly.GetExecutingAssembly().GetName().Version} (English only)";

        /// <summary>
        /// Runs when the page is shown and does nothing. The text is already complete from the
        /// constructor, so returning to the page shows the same content without rebuilding it.
        /// </summary>
        public void NavigatedTo()
        {
           
        }

        /// <summary>
        /// Runs when the page is left and does nothing. No state is held here that needs releasing.
        /// </summary>
        public void NavigatedFrom()
        {
           
        }

        /// <summary>
        /// Reads nothing from disk or resources. It returns the concatenation of the string
        /// literals below, so changing the displayed notes means editing this method. Each block
        /// uses CRLF line endings and Markdown headings and bullets, which suggests the view
        /// renders them as Markdown.
        /// </summary>
        private string ReadReleaseNotes()
        {
            // Unlike the later blocks, this one has no version heading, so it starts directly with
            // its Description section. It is placed first in the returned text.
            var releaseNotes = "###Description\r\n\r\nThis update introduces the overflow report. This report summarizes overflow events of an overflow calculation in a PDF file. \r\nAnother highly requested feature was to read multiple measurements at once, which is now possible.\r\n\r\n### Features and Enhancements\r\n\r\n- Overflow report\r\n- Read multiple records from the device at once\r\n\r\n### Bug fixes\r\n\r\n- fixed: crash when no access to records directory\r\n- fixed: filter on local measurements not working under certain circumstances\r\n- fixed: name and description of overflow calculation can now be customized\r\n- fixed: EUI of LoRa devices is now displayed correctly\r\n- updated device names to official GARVIZA names\r\n\r\n";
            // Each following block opens with its own version heading, followed by description,
            // feature and bug-fix sections.
            var releaseNotes622_2 = "##Version 6.2.21314.3\r\n\r\n###Description\r\n\r\nThis update introduces the device calibration. \r\n\r\n### Features and Enhancements\r\n\r\n- New feature: Device calibration (Adjust / Zeroing)\r\n- Device configuration: Device identification tile is now available for remote transmission unit (ADT1, ARC1, GSM2)\r\n- New language: Japanese (machine translated)\r\n- New language: Russian (machine translated)\r\n\r\n### Bug fixes\r\n\r\n- Fixed crash with double measurements caused by daylight saving time\r\n- Fixed crash with corrupted user-config files\r\n\r\n";
            var releaseNotes622_2_5 = "##Version 6.2.21127.1\r\n\r\n### Description\r\n\r\nThis update introduces the air pressure compensation and some 'quality of life' - improvements.\r\n\r\n### Features and Enhancements\r\n\r\n- Air pressure compensation with measurements from different devices\r\n- Added new limited device support for: ADT - NB and ARC1 - LoRa\r\n\r\n### Bug fixes\r\n\r\n- Export: DOCX export does no longer print chart on a second page by default\r\n\r\n";
            var releaseNotes622_2_4 = "##Version 6.2.20322.1\r\n\r\n### Description\r\n\r\nThis update introduces some requested features and various small bug fixes \r\n\r\n\r\n### Features and Enhancements\r\n\r\n- Major language update for Polish\r\n- Added silent installer for KOLIBRI Desktop. Call installer with option \"/quiet\" to install KOLIBRI Desktop and drivers without any user interaction (Eg. \"KolibriDesktopInstaller.exe /quiet\")\r\n- Added new Calculation: Pressure to Force\r\n- Memory errors of GARVIZA Devices are now recognized and further actions suggested\r\n\r\n### Bug fixes\r\n\r\n- Updated multiple labels in multiple languages\r\n- Fixed: Communication problems with the timezone of IoT devices (ARC1, ADT1) that run with UTC instead of local time\r\n- Fixed: Displayed CTD range not updating after configuration\r\n- Fixed: Unsupported GARVIZA devices were not recognized\r\n\r\n";
            var releaseNotes622_2_3 = "##Version 6.2.20225.1\r\n\r\n### Description\r\n\r\nThis update introduces an improved performance in the device search.\r\n\r\n### Features and Enhancements\r\n\r\n- Device search performance improved. Devices can be selected before all ports finished the search\r\n- Major language update for mandarin\r\n\r\n### Bug fixes\r\n\r\n- Fixed some labels and translations\r\n\r\n";
            var releaseNotes622_2_2 = "##Version 6.2.20191.1\r\n\r\n### Description\r\n\r\nIn this update we introduce the new DEMO MODE. This mode can be used to try out or present KOLIBRI Desktop without connected devices. \r\n\r\n### Features and Enhancements\r\n\r\n- DEMO MODE: Added a mode to use KOLIBRI Desktop without connected devices. This mode can be used to to try out KOLIBRI Desktop without devices.\r\n- New button to delete multiple records at once.\r\n- Configuration: When starting a record the device time is synchronized by default with the option to deselect the synchronisation.\r\n\r\n### Bug fixes\r\n\r\n- Fixed: Exporting Files could generate default filenames that contained invalid symbols\r\n\r\n- Fixed: Water configuration: Default values for gravity and density are indicated\r\n\r\n- Fixed: Water configuration: When loading the water config for the first time many errors were shown\r\n\r\n- Fixed: When exporting a .zip where a folder or zip with the same name existed the export would fail\r\n\r\n  ";
            var releaseNotes622_2_0 = "##Version 6.2.20128.4\r\n\r\n### Description\r\n\r\nWith this version we introduce the compatibility of GARVIZA remote transmission units (https://www.vendor.example/en/products/wireless-solutions). KOLIBRI Desktop can read the measurements from ADT1, ARC1 and GSM-1 & GSM-2 devices.\r\n\r\n### Features and Enhancements\r\n\r\n- **[General]**: New devices supported by KOLIBRI Desktop: ADT1, ARC1, GSM-1, GSM-2. Measurements can be read out but it can not be configured. For a configuration of the remote transmission units it is necessary to use the \"GsmSetup\"-tool (https://www.vendor.example/en/downloads).\r\n- **[General]**: Connected GARVIZA devices that are not supported by KOLIBRI Desktop will now show up as \"not supported GARVIZA device\"\r\n- **[Tools]**: Added the import function for Logger 5 and KOLIBRI JSON files\r\n\r\n### Bug fixes\r\n\r\n- fixed: export file name could contain invalid characters and the export would fail\r\n- fixed: failed import of Logger 5 files now shows the error message why it failed\r\n\r\n";
            var releaseNotes622_2_1 = "##Version 6.2.20100.2\r\n\r\n### Description\r\n\r\nWith this update we introduce many features that were requested and some quality of life upgrades.\r\n\r\n### Features and Enhancements\r\n\r\n- **[Devices]:** Lifted restriction to only have one device connected: Multiple devices can now be connected and will be displayed in the list of ports. It can be switched between devices.\r\n- **[Devices]:** Garviza devices that are not compatible with KOLIBRI Desktop will be recognised and an information will be displayed.\r\n- **[Import]:** Import Logger5 (.dx5) and KOLIBRI (.json) files was has now a summary after the import and the import is way faster\r\n- **[Export]:** Added more information about the record and device to the excel export\r\n- **[Export]:** Export will now export the Units in the KOLIBRI Desktop settings (instead of just bar and celsius)\r\n- **[Export]:** New export format: **Hydras, KOLIBRI Format**\r\n- **[Configuration]**: CTD measuring is now configurable for DCX CTD\r\n- **[Configuration]**: Added new images to overflow configuration\r\n- **[Language]** New languages: **Italian, French and Spanish**\r\n- **[K-114BT]**: The K-114 Bluetooth can now reliably communicate with KOLIBRI Desktop\r\n- **[Support tools]**: Added functionalities to \"read memory\" tool: option to read configuration, option to send directly to Garviza after reading and option to add logfiles when sending to Garviza\r\n### Bug fixes\r\n- Convert overview: shows basic information like connected port, serial number, firmware version...\r\n- Sometimes data records were shown with wrong time because of a wrong timezone conversion\r\n- fixed a bug where interval configuration could not be configured because of a nonsense validation\r\n- Exported Charts now contains an axis for calculated water channels\r\n- Added missing unit to event triggering configuration\r\n- The export now suggests a filename\r\n- fixed: export for multiple records would ignore some of the selected records\r\n- added logfile path when error message says: further infos in the logfile\r\n- KOLIBRI Desktop no longer crashes if the [Logo.jpg] is missing\r\n\r\n";
            var releaseNotes622_2_0_1 = "##Version 6.2.19361.1\r\n\r\n### Description\r\n\r\nWith this update we introduce the water configuration. It is now possible to configure the water configuration on the devices and calculate the water level.\r\n\r\n### Features and Enhancements\r\n\r\n- **[General]**: KOLIBRI Desktop now shows an icon during startup\r\n- **[Configuration]**: Added water configuration\r\n- **[Configuration]**: Rearranged the existing configuration tiles\r\n- **[Import]**: Implemented a experimental feature to import the old Logger 5 files (.dx5)\r\n\r\n### Bug fixes\r\n\r\n- fixed various translation errors\r\n\r\n- fixed bug where the window was invisible even after restart\r\n\r\n";
            var releaseNotes622_2_0_0 = "##Version 6.2.19200.1\r\n\r\n### Description\r\n\r\nIn this update we introduce the event-triggered recording. We reworked the entire device configuration section and added various configuration settings. We also got a lot of feedback and based on that we fixed bugs and added usability features.\r\n\r\n### Features and Enhancements\r\n\r\n- **[General]**: KOLIBRI Desktop no longer automatically searches for devices while communicating with another device\r\n- **[General]**: Navigation is no longer limited while communicating\r\n- **[Configuration]**: Added event-triggered recording\r\n- **[Configuration]**: Reworked the existing configuration\r\n- **[Settings]**: KOLIBRI Desktop settings are no longer reset after an update\r\n- **[Live data]**: The Windows sleep mode is now disabled while recording live data\r\n- **[Device overview]**: Device overview now refreshes after the device is configured \r\n\r\n### Bug fixes\r\n\r\n- If a converter (e.g. K-114) without a manometer is connected there will no longer be error messages\r\n- Live data now uses the selected units instead of the default ones\r\n- Using a customized unit now uses regional format\r\n\r\n";
            var releaseNotes622_1_5 = "##Version 6.2.19136.1\r\n\r\n### Description\r\n\r\nThis version introduces the Dutch translation and focuses on bugfixes. We always welcome feedback and suggestions on how to improve the software.\r\n\r\n### Features and Enhancements\r\n\r\n- **[General]**: New language: KOLIBRI Desktop is now available in **Dutch**.\r\n- **[Export]**: The export of large records now is considerably faster.\r\n\r\n### Bug fixes\r\n\r\n- Sometimes a cable connected K114-BT could end up with communication errors.\r\n- Sometimes modifications in the visualization would not be recognized by the export.\r\n- In rare occasions if a big record was read from a device only the first few measurements where shown afterwards\r\n\r\n";
            var releaseNotes622_1_0 = "##Version 6.2.19058.1\r\n\r\n### Description\r\n\r\nIn this version we focused on implementing *your* feedback requests and suggested design. We always welcome feedback and suggestions on how to improve the software.\r\n\r\n### Features and Enhancements\r\n\r\n- **[General]**: Auto-Update-Notification at start up to show when a new version is available  \r\n- **[General]**: Simplified the default name of data records -> less confusing numbers  \r\n- **[General]**: Improved navigation. Tabs [Settings] and [Help] can be clicked again to go back to previous page\r\n- **[Read Data]**: Added indicator to see which records are already stored on the PC\r\n- **[Read Data]**: Added link to directly visualize stored records\r\n- **[Configuration]**: Calculates time until device memory is full when recording with selected configuration\r\n- **[Live Data]**: Removed configuration dialog and added interval configuration to the front tile\r\n\r\n### Bug fixes\r\n\r\n- Device overview is updated after writing a configuration\r\n- Translated all texts to German\r\n- Conductivity channels of DCX CTD are now available in live data\r\n\r\n### Known limitations\r\n\r\n- It is not possible to use Series30-transmitters directly like in the CCS30 tool\r\n- Wireless connection over B114 BT does not work reliable\r\n\r\n### Roadmap\r\n\r\n- **Event-Trigger configurations** - Configure events and store/read configuration to/from device\r\n- **Water Level configurations** - Configure Water levels and store it into the device. Introducing a new profile system only available for users that care about water calculations.\r\n- **Cloud-to-Desktop connection** - Use KOLIBRI Desktop to store/backup data from the KOLIBRI Cloud and visualize them.\r\n- **Purge obsolete data on the logger device** - Deletion of existing records stored on the device.\r\n- **More languages** - Do you wish other languages? We can do that?\r\n- **CCS30 functionality** - Such as \"Zero function\"\r\n- **Desktop-to-Cloud connection** - Press a button and store records of your device in the cloud. Access this data using www.cloud-portal.example\r\n\r\n";

            // Display order is set by this expression, not by the variable names; for example
            // releaseNotes622_2_0 appears before releaseNotes622_2_1. Twelve blocks are joined by
            // eleven "------" lines. Each is wrapped in CRLFs, so in Markdown it stands on its own
            // line and renders as a horizontal rule. A new block has no effect until it is added
            // here.
            return releaseNotes + "\r\n------\r\n" + releaseNotes622_2 + "\r\n------\r\n" + releaseNotes622_2_5 + "\r\n------\r\n" + releaseNotes622_2_4 + "\r\n------\r\n" + releaseNotes622_2_3 + "\r\n------\r\n" + releaseNotes622_2_2 + "\r\n------\r\n" + releaseNotes622_2_0 + "\r\n------\r\n" + releaseNotes622_2_1 + "\r\n------\r\n" + releaseNotes622_2_0_1 + "\r\n------\r\n" + releaseNotes622_2_0_0 + "\r\n------\r\n" + releaseNotes622_1_5 + "\r\n------\r\n" + releaseNotes622_1_0;
        }

        /// <summary>
        /// Raised by NotifyPropertyChanged. In practice the subscribers are the data bindings that
        /// display ReleaseNotes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so that a derived class can raise notifications for its own properties with
        /// the same event.
        /// </summary>
        protected void NotifyPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional invoke reads the delegate once. With no subscribers, the call
            // is a no-op instead of throwing.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
