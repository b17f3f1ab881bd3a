/*
 * Defines the command types: a base carrying Processed and token flags, three category bases
 * (immediate, general and UI), concrete commands derived from them, and a few that derive from
 * Command directly. Commands that carry data offer a parameterless constructor and one that reads
 * named values from a NameValueCollection. Each property stays null when the collection or its key
 * is absent. List values arrive as one '|'-separated string, and surrounding double quotes are
 * stripped from paths and names.
 */
using System;
using System.Linq;

namespace CommandAutomation
{
    public class Command
    {
        public bool Processed { get; set; }
        public bool token { get; set; }

        public Command()
        {
        }
    }

    public class ImmediateCommand : Command
    {
        public ImmediateCommand()
        {
        }
    }

    public class GeneralCommand : Command
    {
        public GeneralCommand()
        {
        }
    }

    public class UICommand : Command
    {
        public UICommand()
        {
        }
    }

    public class Quit : GeneralCommand
    {
        public Quit()
        {
        }
    }

    public class Restart : GeneralCommand
    {
        public Restart()
        {
        }
    }


    public class ShowWindow : UICommand
    {
        public ShowWindow()
        {
        }
    }


    public class Update : UICommand
    {
        public Update()
        {
        }
    }

    public class DeactivateLicense : UICommand
    {
        public DeactivateLicense()
        {

        }
    }

    public class ActivateLicense : UICommand
    {
        public string key { get; set; }

        public ActivateLicense()
        {
        }

        /// <summary>
        /// NameValueCollection.Get joins a repeated key's values with commas, and the key is stored
        /// without any trimming.
        /// </summary>
        public ActivateLicense(System.Collections.Specialized.NameValueCollection parameters)
        {
            key = parameters?.Get("key");
        }
    }


    public class ActivateOffline : UICommand
    {
        public string filePath { get; set; }

        public ActivateOffline()
        {
        }

        /// <summary>
        /// The path is stored exactly as given, without the quote trimming that the parameter-based
        /// constructors apply.
        /// </summary>
        public ActivateOffline(string path)
        {
            filePath = path;
        }
    }

    public class AddArchive : UICommand
    {
        public string[] sources { get; set; }

        public string destinationtape { get; set; }

        public string destinationfolder { get; set; }

        public AddArchive()
        {
        }

        public AddArchive(System.Collections.Specialized.NameValueCollection parameters)
        {
            string sourcesParam = parameters?.Get("sources");
            if (!string.IsNullOrWhiteSpace(sourcesParam))
            {
                // Empty pieces are dropped, then each piece loses whitespace before quotes, so
                // '"C:\a" | "D:\b"' becomes C:\a and D:\b. A piece of only spaces survives as an
                // empty string. A blank or missing value leaves sources null rather than an empty
                // array.
                sources = sourcesParam
                    .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim().Trim('"'))
                    .ToArray();
            }

            // Only quotes are trimmed here, not whitespace, so ' "T1"' becomes ' "T1' because the
            // leading space shields the opening quote.
            destinationtape = parameters?.Get("destinationtape")?.Trim('"');
            destinationfolder = parameters?.Get("destinationfolder")?.Trim('"');
        }
    }

    public class AddRetrieve : UICommand
    {
        public string[] sources { get; set; }

        public string sourcetape { get; set; }

        public string destinationpath { get; set; }

        public AddRetrieve()
        {
        }

        public AddRetrieve(System.Collections.Specialized.NameValueCollection parameters)
        {
            string sourcesParam = parameters?.Get("sources");
            if (!string.IsNullOrWhiteSpace(sourcesParam))
            {
                // Parsed the same way as AddArchive.sources: split on '|', whitespace trimmed,
                // then quotes trimmed.
                sources = sourcesParam
                    .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim().Trim('"'))
                    .ToArray();
            }

            sourcetape = parameters?.Get("sourcetape")?.Trim('"');
            destinationpath = parameters?.Get("destinationpath")?.Trim('"');
        }
    }

    public class GetTapes : UICommand
    {
        public string path { get; set; }

        public GetTapes()
        {
        }

        public GetTapes(System.Collections.Specialized.NameValueCollection parameters)
        {
            path = parameters?.Get("path")?.Trim('"');
        }
    }

    /// <summary>
    /// SentryCrash, SentryException and EnableDebugLogging derive from Command itself, so they
    /// belong to none of the three categories.
    /// </summary>
    public class SentryCrash : Command
    {
        public SentryCrash()
        {
        }
    }

    public class SentryException : Command
    {
        public SentryException()
        {
        }
    }

    public class EnableDebugLogging : Command
    {
        public EnableDebugLogging()
        {
        }
    }
}
