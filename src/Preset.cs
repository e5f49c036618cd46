/*
 * Plain data shapes that preset JSON deserializes into: a preset holds a culture, a target window
 * and blocks, and each block holds an init phrase plus phrases mapped to key strings.
 */
using System.Collections.Generic;

namespace vockspace
{
    class Preset
    {
        public string name { get; set; }
        public string culture { get; set; }
        public string window { get; set; }
        public string comment { get; set; }
        public List<Block> blocks { get; set; }
    }

    class Block
    {
        public string init { get; set; }
        public List<Phrase> phrases { get; set; }
    }

    class Phrase
    {
        public string phrase { get; set; }
        public string keys { get; set; }

    }
}
