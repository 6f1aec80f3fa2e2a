using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace SelviTec
{
    /// <summary>
    /// The mouse and keyboard preferences as 11 values: [0], [1], [2] the mouse thresholds and
    /// acceleration, [3] pointer speed, [4] keyboard delay, [5] repeat speed, [6]-[10] the
    /// FILTERKEYS fields (dwFlags, iWaitMSec, iDelayMSec, iRepeatMSec, iBounceMSec).
    /// </summary>
    internal interface IEntradaWindows
    {
        uint[] Ler();
        void Gravar(uint[] valores);
    }

    internal sealed class EntradaWindows : IEntradaWindows
    {
        const uint LerMouse = 0x0003, GravarMouse = 0x0004, LerRepeticao = 0x000A, GravarRepeticao = 0x000B, LerAtraso = 0x0016, GravarAtraso = 0x0017;
        const uint LerFiltro = 0x0032, GravarFiltro = 0x0033, LerVelocidade = 0x0070, GravarVelocidade = 0x0071;
        // SPIF_UPDATEINIFILE | SPIF_SENDCHANGE: kept in the user profile and announced to the
        // running programs.
        const uint Perfil = 0x01 | 0x02;
        // FILTERKEYS is six DWORDs, cbSize first, so it travels as a uint array of 24 bytes.
        const uint TamanhoFiltro = 24;

        [DllImport("user32.dll", SetLastError = true)] private static extern bool SystemParametersInfo(uint acao, uint parametro, uint[] dados, uint opcoes);
        [DllImport("user32.dll", SetLastError = true)] private static extern bool SystemParametersInfo(uint acao, uint parametro, IntPtr dados, uint opcoes);

        public uint[] Ler()
        {
            uint[] mouse = new uint[3], velocidade = new uint[1], atraso = new uint[1], repeticao = new uint[1];
            var filtro = new uint[] { TamanhoFiltro, 0, 0, 0, 0, 0 };
            Conferir(SystemParametersInfo(LerMouse, 0, mouse, 0));
            Conferir(SystemParametersInfo(LerVelocidade, 0, velocidade, 0));
            Conferir(SystemParametersInfo(LerAtraso, 0, atraso, 0));
            Conferir(SystemParametersInfo(LerRepeticao, 0, repeticao, 0));
            Conferir(SystemParametersInfo(LerFiltro, TamanhoFiltro, filtro, 0));
            return mouse.Concat(velocidade).Concat(atraso).Concat(repeticao).Concat(filtro.Skip(1)).ToArray();
        }

        /// <summary>
        /// The pointer speed goes in pvParam itself and the keyboard values in uiParam, as
        /// SystemParametersInfo expects for those settings.
        /// </summary>
        public void Gravar(uint[] valores)
        {
            Conferir(SystemParametersInfo(GravarMouse, 0, valores.Take(3).ToArray(), Perfil));
            Conferir(SystemParametersInfo(GravarVelocidade, 0, new IntPtr(valores[3]), Perfil));
            Conferir(SystemParametersInfo(GravarAtraso, valores[4], IntPtr.Zero, Perfil));
            Conferir(SystemParametersInfo(GravarRepeticao, valores[5], IntPtr.Zero, Perfil));
            Conferir(SystemParametersInfo(GravarFiltro, TamanhoFiltro, new[] { TamanhoFiltro }.Concat(valores.Skip(6)).ToArray(), Perfil));
        }

        private static void Conferir(bool aceito)
        {
            if (!aceito) throw new InvalidOperationException("O Windows recusou a preferência de mouse e teclado. " + new Win32Exception().Message);
        }
    }
}
