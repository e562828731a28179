/*
 * Splits XML text that arrives in chunks into complete top-level elements. GetFragments calls
 * ParseFragment repeatedly on the newest chunk in the list. ParseFragment keeps its parse state,
 * open-tag depth and inside-quote flag across calls, so an element split over several chunks
 * completes when later text arrives. The element's start chunk and position are held in
 * m_start_list_index and m_start_index. Once an element closes, GetFragments joins the text from
 * that start to the end index, drops the consumed chunks, and keeps any rest of the last chunk for
 * the next pass. Double-quoted text is skipped throughout, and XmlFind offers the same quote-aware
 * search for one character.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace DradaBex.IndiCom
{
	public class IndiXmlFragmentParser
	{
		/// <summary>
		/// This is a candidate start, recorded at each '&lt;' while no element is pending. It is
		/// copied to the caller's start only once the next character shows an opening tag rather
		/// than a closing one.
		/// </summary>
		int m_fragment_start_index = -1;
		int m_fragment_start_list_index = -1;
		int m_current_index;
		/// <summary>
		/// Open-element depth. It rises on each opening tag and falls at the '&gt;' of a closing
		/// tag or of a self-closing '/&gt;'.
		/// </summary>
		int m_nb_closing_tag_to_find;
		/// <summary>
		/// Toggled at every '"' in any state, so a '&lt;', '&gt;' or '/' inside quotes never
		/// changes the parse.
		/// </summary>
		bool is_inside_string;

		Stopwatch m_stopwatch = new Stopwatch();

		/// <summary>
		/// The stopwatch is started and stopped but never reset, so the logged time is cumulative
		/// across calls. The call counter only advances when this is set.
		/// </summary>
		public bool LogStopwatch;

		int m_get_fragment_count;


		/// <summary>
		/// initial waits for '&lt;'. entry_car_found has just seen '&lt;'. closing_car_found has
		/// seen '&lt;/' or a '/' inside a tag. new_tag_found is inside an opening tag.
		/// </summary>
		enum XmlParseState
		{
			initial,
			entry_car_found,
			closing_car_found,
			new_tag_found,
			ending_tag_car_found
		}

		XmlParseState m_state;


		/// <summary>
		/// Clears the positions, depth, quote flag and counter. m_state, m_start_list_index and
		/// m_start_index are left as they are.
		/// </summary>
		public void Reset()
		{
			m_fragment_start_index = -1;
			m_fragment_start_list_index = -1;
			m_current_index = 0;
			m_nb_closing_tag_to_find = 0;
			is_inside_string = false;
			m_get_fragment_count = 0;
		}

		/// <summary>
		/// Chunk and position where the pending fragment starts, -1 while none is pending.
		/// </summary>
		int m_start_list_index = -1;
		int m_start_index = -1;

		/// <summary>
		/// Scans only the last chunk in sources, so it must run after each chunk is appended. It
		/// returns true at the '&gt;' that brings the depth back to zero, with end_index set to
		/// that position. For example, "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;" reaches depth 2 at b, drops
		/// to 1 at '/&gt;', and returns with end_index 10.
		/// </summary>
		public bool ParseFragment(List<string> sources, ref int start_list_index, ref int start_index, out int end_index)
		{
			end_index = -1;
			string source = sources[sources.Count - 1];

			for (int i = 0; i < source.Length; i++)
			{
				if (source[i] == '"')
				{
					is_inside_string = !is_inside_string;
					continue;
				}
				else if (is_inside_string)
				{
					continue;
				}

				switch (m_state)
				{
					case XmlParseState.initial:
						if (source[i] == '<')
						{
							// Only records a start while none is pending, so nested tags do not
							// move the element's start.
							if (start_list_index == -1)
							{
								m_fragment_start_list_index = sources.Count - 1;
								m_fragment_start_index = i;
							}
							m_state = XmlParseState.entry_car_found;
						}
						break;
					case XmlParseState.entry_car_found:
						if (source[i] == '/')
						{
							m_state = XmlParseState.closing_car_found;
						}
						else
						{
							m_nb_closing_tag_to_find++;
							m_state = XmlParseState.new_tag_found;
							if (start_list_index == -1)
							{
								start_list_index = m_fragment_start_list_index;
								start_index = m_fragment_start_index;
							}
						}
						break;
					case XmlParseState.closing_car_found:
						if (source[i] == '>')
						{
							m_nb_closing_tag_to_find--;
							m_state = XmlParseState.initial;
							// Only the outermost close ends the fragment. Inner closes just return
							// to the initial state.
							if (m_nb_closing_tag_to_find == 0)
							{
								end_index = i;
								return true;
							}
						}
						break;
					case XmlParseState.new_tag_found:
						if (source[i] == '>')
						{
							m_state = XmlParseState.initial;
						}
						else if (source[i] == '/')
						{
							m_state = XmlParseState.closing_car_found;
						}
						break;
				}
			}
			return false;
		}


		/// <summary>
		/// Parses a single string passed by ref, resuming from m_current_index. On success it
		/// returns the element, trims source to the text after it, and calls Reset.
		/// </summary>
		bool ParseFragment2(ref string source, out string fragment)
		{
			fragment = "";

			if (m_current_index >= source.Length)
			{
				return false;
			}

			if (m_fragment_start_index == -1)
			{
				m_fragment_start_index = source.IndexOf('<', m_current_index);

				if (m_fragment_start_index <0)
				{
					m_current_index = source.Length;
					return false;
				}

				m_current_index = m_fragment_start_index + 1;

				if (m_current_index == source.Length)
				{
					m_fragment_start_index = -1;
					return false;
				}

				if (source[m_current_index++] == '/')
				{
					m_fragment_start_index= -1;
					return false;
				}
			}

			while (m_current_index < source.Length)
			{
				if (source[m_current_index] == '"')
				{
					is_inside_string = !is_inside_string;
					m_current_index++;
					continue;
				}
				else if (is_inside_string)
				{
					m_current_index++;
					continue;
				}
				else
				{
					// solution: count tag opening
					if (source[m_current_index] == '<')
					{
						// Returns without advancing past a trailing '<', so the index still points
						// at it.
						if (m_current_index == source.Length - 1)
						{
							// reached end of string
							return false;
						}

						m_current_index++;
						if (source[m_current_index] == '/')
						{
							int next_index = source.IndexOf('>', m_current_index);
							if (next_index == -1)
							{
								// '>' not found
								m_current_index--;
								return false;
							}
							else
							{
								m_current_index = next_index;
								m_nb_closing_tag_to_find--;
							}
						}
						else
						{
							m_nb_closing_tag_to_find++;
						}
					}
					else if (source[m_current_index] == '/')
					{
						if (m_current_index == source.Length - 1)
						{
							// reached end of string
							return false;
						}

						m_current_index++;
						if (source[m_current_index] == '>')
						{
							m_nb_closing_tag_to_find--;
						}
					}

					if (m_nb_closing_tag_to_find == 0)
					{
						// no more closing tags to find
						// take the whole fragment
						fragment = source.Substring(m_fragment_start_index, m_current_index - m_fragment_start_index + 1);
						if (m_current_index < source.Length - 1)
						{
						source = source.Substring(m_current_index + 1);
						}
						else
						{
							source = "";
						}
						Reset();
						return true;
					}

				}

				m_current_index++;
			}
			return false;
		}

		
		/// <summary>
		/// Drains every complete element currently available, in order. It returns true when at
		/// least one was found.
		/// </summary>
		public bool GetFragments(List<string> sources, out string[] fragments)
		{
			m_stopwatch.Start();
			List<string> list_ret = new List<string>();

			while (true)
		   {
			int end_index;
				if (sources.Count == 0)
				{
					break;
				}
				if (!ParseFragment(sources, ref m_start_list_index, ref m_start_index, out end_index))
				{
					// fragment not finished, nothing to read
					break;
				}
				// fragment found, so convert it to string
				// while destroying the buffers it finishes

				StringBuilder sb = new StringBuilder();

				// If the element starts in the last chunk, it is a single substring. Otherwise the
				// pieces are joined: for chunks ["<a>", "x</a>"] with start (0,0) and end 3, the
				// result is "<a>" plus "x</a>".
				if (sources.Count - 1 == m_start_list_index)
				{
					sb.Append(sources[m_start_list_index].Substring(m_start_index, end_index - m_start_index + 1));
				}
				else
				{
					sb.Append(sources[m_start_list_index].Substring(m_start_index));
					for (int i = m_start_list_index + 1; i < sources.Count - 1; i++)
					{
						sb.Append(sources[i]);
					}
					sb.Append(sources[sources.Count - 1].Substring(0, end_index + 1));
				}

				// add fragment to list
				list_ret.Add(sb.ToString());

				// now remove the used strings
				// Every chunk before the last one is used up. The last chunk keeps only the text
				// after end_index, or is removed when nothing follows.
				sources.RemoveRange(0, sources.Count - 1);
				if (end_index < sources[0].Length -1)
				{
					sources[0] = sources[0].Substring(end_index + 1);
				}
				else
				{
					sources.RemoveAt(0);
				}

				// reset fragment position
				m_start_list_index = m_start_index = -1;
		
		  }

			fragments = list_ret.ToArray();
			m_stopwatch.Stop();
			if (LogStopwatch)
			{
				IndiLogger.LogInfo(string.Format("GetFragments: Counter:{0} Found:{1}, elapsed:{2}ms", ++m_get_fragment_count, fragments.Length, m_stopwatch.ElapsedMilliseconds));
			}


			return list_ret.Count > 0;
		}




		/// <summary>
		/// Returns the index of the first car outside double quotes between start_index and
		/// end_index, or -1 if there is none. A negative end means the rest of the text, and the
		/// end is clamped to the last character. Quote state starts as outside, so start_index must
		/// not fall inside a quoted value. For example, XmlFind("a=\"x&gt;\"&gt;", '&gt;', 0) skips
		/// the quoted '&gt;' at 4 and returns 6.
		/// </summary>
		static public int XmlFind(string text, char car, int start_index, int end_index = -1)
		{
			if (end_index < 0)
			{
				end_index = text.Length;
			}
			end_index = Math.Min(text.Length - 1, end_index);

			bool is_inside_string = false;

			for (int i = start_index; i <= end_index; i++)
			{
				char cc = text[i];
				if (cc == '"')
				{
					is_inside_string = !is_inside_string;
					continue;
				}
				if (!is_inside_string && cc == car)
				{
					return i;
				}
			}
			return -1;

		}

		
	}
}
