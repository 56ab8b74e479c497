/*
 * Declares two data-only types nested in the partial SourcesGenInternal class: an enum of link
 * kinds that each carry a text tag, and a mutable struct of per-section settings; neither type
 * defines any methods.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SourceGenerator.Domain.SourcesGen
{
    internal partial class SourcesGenInternal
    {
        /// <summary>
        /// Each tag lives in the Description text rather than in the member name, and the two
        /// differ; for example, Programm carries programm and Component keeps its capital C.
        /// </summary>
        internal enum CodeGenLinkType
        {
            [Description("input_var")]
            InputVariable,
            [Description("output_var")]
            OutputVarible,
            [Description("programm")]
            Programm,
            [Description("task")]
            Task,
            [Description("child")]
            Child,
            [Description("Component")]
            Component
        }
        
        /// <summary>
        /// As a struct it is copied on assignment, and sections2values stays null until something
        /// assigns it.
        /// </summary>
        internal struct AllSectionInfo
        {
            public string name;
            public string PrefixSeparator;
            public string PostfixSeparator;
            public string DestinationPath;
            public bool isNeedFirstPrefixSeparator;
            public bool isNeedLastPostfixSeparator;
            public bool is_once;
            public bool is_unique;
            public bool is_descent;
            public bool has_path;
            public int pos;
            public int size;
            public bool has_link;
            public CodeGenLinkType link;
            public bool has_split;
            public Dictionary<string, string> sections2values;
            public string atTask;
        };
    };

    
}
