/*
 * Measures elapsed wall-clock time with DateTime.Now and records tagged entries, some with a score
 * breakdown and a temperature. WriteLog serializes these entries to an XML file along with
 * Program.ARGS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace CurvedNonogramsGenerator
{
    class Timer
    {
        DateTime starttime;
        /// <summary>
        /// Both elapsed-time getters move this mark, so a time since the last check is measured
        /// from whichever getter ran last.
        /// </summary>
        DateTime lastcheckedtime;
        List<XMLTime> log;
        public Timer()
        {
            Reset();
        }
        public void Reset()
        {
            // Reset clears the recorded entries as well. Restart only restarts the clocks.
            log = new List<XMLTime>();
            Restart();
        }
        public void Restart() { starttime = DateTime.Now; lastcheckedtime = starttime; }
        public double GetMillisecondsSinceStart()
        {
            DateTime nowtime = DateTime.Now;
            var Span = nowtime - starttime;
            lastcheckedtime = nowtime;
            return Span.TotalMilliseconds;
        }
        public double GetMillisecondsSinceLastChecked()
        {
            DateTime nowtime = DateTime.Now;
            var Span = nowtime - lastcheckedtime;
            lastcheckedtime = nowtime;
            return Span.TotalMilliseconds;
        }


        public void Log(double time, string tag, ScoreBundle scores, double temperature = -1)
        {
            XMLTime t = new XMLTime();
            List<XMLScore> partials = new List<XMLScore>();
            t.time = time;
            t.tag = tag;
            // A zero sum stores no score or parts. score stays 0, and partials stays null, which
            // XmlSerializer omits from the output.
            if (scores.sum != 0)
            {
                t.score = scores.sum;
                foreach ((string,double) score in scores.scores)
                {
                    XMLScore xmlscore = new XMLScore();
                    xmlscore.name = score.Item1;
                    xmlscore.value = score.Item2;
                    partials.Add(xmlscore);
                }
                t.partials = partials.ToArray();
            }
            // The default of -1 is written when no temperature is given.
            t.temperature = temperature;
            
            log.Add(t);
        }
        
        public void WriteLog(string path)
        {
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(XMLTimeLog));
            // FileMode.Create replaces any existing file at this path.
            FileStream outStream = new FileStream(path, FileMode.Create);
            XMLTimeLog l = new XMLTimeLog();
            l.args = Program.ARGS;
            l.times = log.ToArray();
            s.Serialize(outStream, l);
            outStream.Flush();
            outStream.Close();
        }


    }
    [XmlRoot("log")]
    public class XMLTimeLog
    {
        [XmlElement("arg")]
        public string[] args;
        [XmlElement("time")]
        public XMLTime[] times;
    }
    public class XMLTime
    {
        [XmlAttribute("time")]
        public double time;
        [XmlAttribute("tag")]
        public string tag;
        [XmlAttribute("score")]
        public double score;
        [XmlElement("partialscore")]
        public XMLScore[] partials;
        [XmlAttribute("temperature")]
        public double temperature;
    }
    public class XMLScore
    {
        [XmlAttribute("name")]
        public string name;
        [XmlText]
        public double value;
    }
}
