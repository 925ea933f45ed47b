/*
 * Runs the translator once over a minimal plant built around a single model and one process unit
 * component, and writes the result to an XML file. Translate subscribes to four progress events
 * and maps each onto its own band of a 0 to 100 scale, reported through OnProgress. It then
 * registers the selected global attributes and the gas-phase handling, builds a root unit wrapping
 * one unit of the given component, and serializes it. It returns "OK" on success and an error text
 * otherwise; a GUIFriendlyException also shows a message box.
 */
using ProcessCodeReader;
using ProcessCodeTranslator;
using ProcessCodeTranslator.Events;
using SumoModelTranslator;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using Utl;
using System.Windows.Forms;

namespace ModelChecker
{
    class TranslatorWrapper
    {
        public Action<float> OnProgress
        { get; set; }

        public IPreProcess PreProcessor
        { get; set; }

        /// <summary>
        /// Reporting is skipped when no handler is attached, so Translate also works without a
        /// progress listener.
        /// </summary>
        void SendProgress(float progress)
        {
            if (OnProgress != null)
            {
                OnProgress(progress);
            }
        }

        public string Translate(Plant plant, SumoLogger sumoLogger, HashSet<string> searchPaths, string puName, string xmlGeneratedPah, string cacheDir="", string installCacheDir="", Pages.InitPage.PHandIS pHFlag = Pages.InitPage.PHandIS.PH_OFF_IS_OFF)
        {
            // The four stages fill consecutive bands: reading 0 to 50, model code 50 to 65,
            // aliasing 65 to 95, XML 95 to 100. For example, a model-code event at 3 of 6 reports
            // 50 + 0.5 × 15 = 57.5.
            Action<ProgressEvent> progressAction = (pe) =>
            {
                SendProgress((float)pe.Progress / (float)pe.TotalCount * 50);
            };
            Action<ModelCodeProgressEvent> onProgressModel = (pe) =>
            {
                SendProgress(50 + (float)pe.Progress / (float)pe.TotalCount * 15);
            };
            Action<AliasingProgressEvent> onAliasingProgress = (pe) =>
            {
                SendProgress(65 + (float)pe.Progress / (float)pe.TotalCount * 30);
            };
            Action<XmlProgressEvent> onXmlProgress = (pe) =>
            {
                SendProgress(95 + (float)pe.Progress / (float)pe.TotalCount * 5);
            };
            try
            {
                // Subscriptions are made before any translator call so that progress from every
                // stage reaches these handlers.
                EventAggregator.Instance.Subscribe<ModelCodeProgressEvent>(onProgressModel);
                EventAggregator.Instance.Subscribe<AliasingProgressEvent>(onAliasingProgress);
                EventAggregator.Instance.Subscribe<XmlProgressEvent>(onXmlProgress);
                EventAggregator.Instance.Subscribe<ProgressEvent>(progressAction);

                Translator translator = new Translator();
                translator.Init(searchPaths, sumoLogger, true, cacheDir, installCacheDir);
                // The model is registered under the alias MODEL, which the root's model slot, the
                // structure unit and the PAR parameter all refer to below.
                translator.AddModel("MODEL", plant.Model.Name);

                PreProcessor = translator.GetPreprocessor();

                List<SumoCode> globalAttributes = new List<SumoCode>();
                // Only the symbols of the selected combination are registered, each with default
                // False but pH and IS, which follow the pH/IS flag; the true/false values in the
                // combination are not applied here.
                foreach (var pair in plant.GlobalAttributes[plant.GlobalAttrIndex])
                {
                    SumoCode sumoCode = new SumoCode();
                    sumoCode.SetProperty("Symbol", pair.Key);
                    // && binds tighter than || and the conditional operator binds loosest, so the
                    // whole || expression chooses between True and False.
                    sumoCode.SetProperty("Default", pair.Key == "pH" && pHFlag != Pages.InitPage.PHandIS.PH_OFF_IS_OFF || pair.Key == "IS" && pHFlag == Pages.InitPage.PHandIS.PH_ON_IS_ON ? "True" : "False");
                    globalAttributes.Add(sumoCode);
                }

                translator.SetGlobalAttributes(globalAttributes);

                var atts = new GroupedList<SumoCode>();
                // A single handling G.SV, scoped to MODEL, whose default is the plant's gas phase
                // with its first letter capitalised; for example, gas becomes Gas.
                SumoCode svs = new SumoCode();
                svs.SetProperty("Symbol", "G.SV");
                svs.SetProperty("Default", ToUpperFirst(plant.GasPhase));
                svs.SetProperty("$type", "Handling");
                svs.SetProperty("$info", "Scope(MODEL)");
                atts.Add("Scope(MODEL)", svs);
                translator.SetGlobalHandlings(atts);

                // The callback gives the root one model slot named MODEL; the root is cast to
                // ProcessUnit because SetModels is called on that type.
                var rootUnit = translator.CreateRoot("Plant", "", (root) =>
                {
                    var processUnit = root as ProcessUnit;
                    SumoCode sumoCode = new SumoCode();
                    sumoCode.SetProperty("Symbol", "MODEL");
                    sumoCode.SetProperty("$type", "Model");
                    List<SumoCode> sumoCodes = new List<SumoCode>() { sumoCode };
                    processUnit.SetModels(sumoCodes);
                });


                List<SumoCode> parameters = new List<SumoCode>();
                List<SumoCode> structure = new List<SumoCode>();
                List<SumoCode> intConnections = new List<SumoCode>();

                SumoCode par = new SumoCode();
                par.SetProperty("Symbol", "PAR");
                par.SetProperty("Name", "MODEL.PAR.Name");
                par.SetProperty("Default", "MODEL.PAR.Default");
                par.SetProperty("Low limit", "\"MODEL.PAR.Low limit\"");
                par.SetProperty("High limit", "\"MODEL.PAR.High limit\"");
                par.SetProperty("Unit", "MODEL.PAR.Unit");
                par.SetProperty("$row", "SUMO");
                parameters.Add(par);

                // The structure holds one instance of the component puName, named processUnit and
                // bound to MODEL; no internal connections are declared.
                SumoCode unit = new SumoCode();
                unit.SetProperty("Unit component", puName);
                unit.SetProperty("Unit name", "processUnit");
                unit.SetProperty("Models", "MODEL");
                structure.Add(unit);

                rootUnit.SetParameters(parameters);
                rootUnit.SetInternalConnections(intConnections);
                rootUnit.SetStructure(structure);

                translator.LoadProcessUnit(rootUnit);

                var heap = new Dictionary<string, ISet<string>>();
                // Unconnected ports and unchanged parameters are left out of the written XML.
                translator.SerializeToXml(xmlGeneratedPah, SerializeOptions.IgnoreUnConnectedPorts | SerializeOptions.IgnoreUnChangedParameters, heap);

                return "OK";
            }
            catch (Utl.GUIFriendlyException e)
            {
                // The message box blocks until it is dismissed; then the language entry and the
                // data text are returned as the error result.
                MessageBox.Show(e.DataToString(), "CALLEMEX Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return e.LangEntry + " " + e.DataToString();
            }
            catch (Exception e)
            {
                // Any other failure is returned as its message only, without a dialog.
                return e.Message;
            }
        }

        /// <summary>
        /// Only the first character changes, using invariant culture; null or empty input gives an
        /// empty string.
        /// </summary>
        static public string ToUpperFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            char[] letters = s.ToCharArray();
            letters[0] = char.ToUpperInvariant(letters[0]);
            return new string(letters);
        }
    }
}
