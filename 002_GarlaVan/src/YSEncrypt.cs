/*
 * Declares the partial class YSEncrypt, which has only an empty parameterless constructor.
 */
using System.Security.Cryptography;
using System.Windows.Forms;

namespace GarlaVan
{
	public partial class YSEncrypt
	{
		public YSEncrypt()
		{
		}
	}
}
