using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.Fpga;

namespace AlgoI2CPhy
{
    /// <summary>
    /// /Response from the I2C API for the FIFO commands
    /// </summary>
    public class I2CApiResponseFifo
    {
        /// <summary>
        /// Did the command succeed
        /// </summary>
        public bool Fail { get; set; }
        /// <summary>
        /// numberic value response from API to be parsed by test class. Typically has Fail bool in high order bit
        /// </summary>
        public uint ResponseValue { get; set; }
        /// <summary>
        /// Application output string from API to be output
        /// </summary>
        public string ResponseString { get; set; }
        /// <summary>
        /// byte array response from API to be parsed by test class
        /// </summary>
        public byte[] ResponseData { get; set; }
    }

    /// <summary>
    /// /Response from the I2C API
    /// </summary>
    public class I2CApiResponse
    {
        /// <summary>
        /// Did the command succeed
        /// </summary>
        public bool Fail { get; set; }
        /// <summary>
        /// numberic value response from API to be parsed by test class. Typically has Fail bool in high order bit
        /// </summary>
        public uint ResponseValue { get; set; }
        /// <summary>
        /// Application output string from API to be output
        /// </summary>
        public string ResponseString { get; set; }
    }

    /// <summary>
    /// Class to test the basic space IP (not port/interface specific)
    /// </summary>
    public class I2CFpgaDesign : MarshalByRefObject, IDutFpga, IDutDeviceInSocketTests
    {
        #region ***************** private fields *************************************
        protected static readonly DataIO.Logger.DAIOLogger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();

        private List<IPinResource> _interposerPinResources;

        #endregion ***************** private fields *************************************

        #region ***************** protected properties *******************************

        protected IHardwareControl Control;
        protected IDut Dut;
        protected IAlgoI2CApi I2CApi { get; set; }

        #endregion

        #region ***************** public properties **********************************

        public int DutId { get; set; }

        // get the fpga bitstream embedded in the DLL
        public Stream FpgaBitStream => Assembly.GetExecutingAssembly().GetManifestResourceStream("SdPhy.sdphy.bit");
        /// <summary>
        /// Created lazily on first access; the same list instance is returned afterwards, so
        /// callers that add to it modify the shared list.
        /// </summary>
        public List<IPinResource> InterposerPinResources => _interposerPinResources ?? (_interposerPinResources = new List<IPinResource>());

        /// <summary>
        /// Each entry is a pin name, optionally followed by '&amp;' and extra information that
        /// DoContinuityTest inspects.
        /// </summary>
        public string[] PinResourceFilter { get; protected set; }

        #endregion ****************** public properties

        #region ***************** Initializers ***************************************
        /// <summary>
        /// Construct Algo space Control
        /// </summary>
        /// <param name="controlHardware"># Hardware for Control Block
        /// </param>
        /// <returns># Algo Control</returns>
        public IHardwareControl ConstructHardwareControl(IHardware controlHardware)
        {
            // Returns no control block, so callers must supply one from elsewhere.
            return null;
        }


        /// <summary>
        /// Do anything DUT space that is needed to bring up DUT
        /// </summary>
        /// <param name="dutHardware">Dut Hardware Instance</param>
        /// <param name="control">Control Block Instance</param>
        /// <param name="dut">Parent DUT Block Instance</param>
        /// <param name="dutData">Specific Dut Type (IS750, 78S, ...)</param>
        public void InitDut(IHardware dutHardware, IHardwareControl control, IDut dut, IDutData dutData)
        {
            // The API object is created only once; a later InitDut keeps the first instance, built
            // from the first hardware, control and DUT data passed in.
            if (I2CApi == null)
            {
                I2CApi = new VhdlI2CApi(dutHardware, control, dut, dutData);
            }

            Dut = dut;
            Control = control;
            // DutId is read from dut before logging, so dut must not be null.
            DutId = dut.Id;
            Logger.Info(" *****  DUT{0}  ****   Init DUT ***** ", DutId);
            // Missing feature discovery is only logged as an error; initialization still completes
            // and no exception is raised.
            if (control is IFeatureDiscovery)
            {
                Logger.Info(" *****  DUT{0}  **** IFeatureDiscovery part of Control ***** ", DutId);
            }
            else
            {
                Logger.Info(" *****  DUT{0}  **** ERROR: IFeatureDiscovery not part of Control ***** ", DutId);
            }
        }

        /// <summary>
        /// Pin Resource name includes extra information betweeen the separator
        /// </summary>
        /// <param name="inPin">pin_name(&lt;separator&gt;&lt;real_pin_name&gt; or pin_name&lt;separator&gt;&lt;separator&gt;&lt;extra_info&gt;.</param>
        /// <returns>pin_name or &lt;real_pin_name&gt;</returns>
        private string GetRealPinName(string inPin)
        {
            var pinName = inPin;
            // Only the listed EX pins get a signal label appended, e.g. "EX4" becomes "EX4 - SDA";
            // any other name, including an unknown EX pin, is returned unchanged. Matching is
            // exact and case-sensitive.
            switch (inPin)
            {
                case "EX3":
                    pinName = "EX3 - SCL";
                    break;
                case "EX4":
                    pinName = "EX4 - SDA";
                    break;
                case "EX5":
                    pinName = "EX5 - RST";
                    break;
                case "EX9":
                    pinName = "EX9 - A0";
                    break;
                case "EX10":
                    pinName = "EX10 - A1";
                    break;
                case "EX11":
                    pinName = "EX11 - A2";
                    break;
                case "EX17":
                    pinName = "EX17 - WE";
                    break;
            }

            return pinName;
        }
        #endregion ***************** Initializers ***************************************

        #region ***************** IDutFpga ******************************************

        /// <summary>
        /// Check continuity between loader/system
        /// </summary>
        /// <returns>true = pass, false = fail</returns>
        public virtual bool DoContinuityTest()
        {
            List<IPinResource> pinResourceSubset;
            // A null or empty filter means all pin resources of the control block are used.
            if (PinResourceFilter == null || PinResourceFilter.Length == 0)
            {
                // Control is assigned only by InitDut, so calling this before InitDut dereferences
                // a null reference.
                pinResourceSubset = Control.PinResources;
            }
            else
            {
                pinResourceSubset = new List<IPinResource>();
                // Entries whose second '&' part contains "SKIP" are skipped with a console note;
                // any other entry names a pin that must exist.
                foreach (var pin in PinResourceFilter)
                {
                    var pinInfo = pin.Split('&');
                    if (pinInfo.Length > 1 && pinInfo[1].Contains("SKIP"))
                    {
                        Console.WriteLine("   Skip pin: '{0}' for continuity test ", pinInfo[0]);
                    }
                    else if (Control.PinResources.Any(x => x.PinName == pinInfo[0]))
                    {
                        // Find returns the first resource with that name; duplicate pin names in
                        // Control.PinResources contribute only one entry.
                        pinResourceSubset.Add(Control.PinResources.Find(x => x.PinName == pinInfo[0]));
                    }
                    else
                    {
                        throw new ViperExceptions.ViperException((Enum) ErrorCodes.NoDriver, string.Format("Pin '{0}' not found", pin));
                    }
                }
            }
            // Passes only when every chosen pin passes its continuity check.
            return pinResourceSubset.All(x => x.ContinuityTest(Dut, Control));
        }

        /// <summary>
        /// Check continuity between loader/interposer pins.
        /// </summary>
        /// <returns>true = pass, false = fail</returns>
        public virtual bool DoEmptySocketTest()
        {
            return InterposerPinResources.All(x => x.ContinuityTest(Dut, Control));
        }

        #endregion IDutFpga
    }
}
