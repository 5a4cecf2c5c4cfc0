// VM console: noVNC sessions of NeoNoVncConsoleHost, fullscreen, and the postMessage commands of
// NeoNoVncConsoleFrame. noVNC is copied from npm into ../lib/novnc by the NeoNpmAssets build target.
import RFB from '../lib/novnc/core/rfb.js';
import keysyms from '../lib/novnc/core/input/keysymdef.js';

const maxClipboardLength = 64 * 1024;
const sessions = new WeakMap();
const fullscreenWatchers = new WeakMap();

const result = (handled, ok, error = null) => ({ handled, ok, error });

export function mount(host, wsUrl, viewOnly, allowClipboard, allowFullscreen, focusOnConnect, dotNetRef, password) {
    dispose(host);
    const rfb = new RFB(host, wsUrl, { credentials: { password } });
    const session = { rfb, connected: false, wasConnected: false, failed: false, closed: false, remoteText: null };
    sessions.set(host, session);
    rfb.viewOnly = viewOnly;
    rfb.focusOnClick = !viewOnly;
    rfb.scaleViewport = true;

    // A session replaced or disposed by .NET reports nothing more.
    const notify = (method, ...args) => {
        if (sessions.get(host) === session) {
            dotNetRef.invokeMethodAsync(method, ...args).catch(() => { });
        }
    };

    rfb.addEventListener('connect', () => {
        session.connected = session.wasConnected = true;
        notify('NotifyConnected');
        if (focusOnConnect && !viewOnly) {
            rfb.focus();
        }
    });
    rfb.addEventListener('disconnect', e => {
        session.connected = false;
        session.closed = true;
        if (e.detail.clean) {
            notify('NotifyDisconnected');
        } else if (!session.failed) {
            notify('NotifyError', session.wasConnected
                ? 'La conexión con la consola se cortó.'
                : 'No se pudo conectar con el servidor de consola.');
        }
    });
    rfb.addEventListener('credentialsrequired', () => rfb.sendCredentials({ password }));
    rfb.addEventListener('securityfailure', e => {
        session.failed = true;
        notify('NotifyError', 'El servidor de consola rechazó el ticket' + (e.detail.reason ? `: ${e.detail.reason}` : '.'));
    });
    if (allowClipboard) {
        rfb.addEventListener('clipboard', e => {
            session.remoteText = e.detail.text;
            notify('NotifyRemoteClipboardAvailable', !!session.remoteText);
        });
    }
}

export function dispose(host) {
    const session = sessions.get(host);
    if (!session) {
        return;
    }

    sessions.delete(host);
    // A session the server already closed is left alone: noVNC logs an error on a second disconnect.
    if (!session.closed) {
        session.rfb.disconnect();
    }
}

export function focus(host) {
    sessions.get(host)?.rfb.focus();
}

export function inspectFocus(host) {
    const session = sessions.get(host);
    const active = document.activeElement;
    return {
        mounted: !!session,
        connected: !!session?.connected,
        canvasFocused: !!active && active === host.querySelector('canvas'),
        activeElement: active?.tagName?.toLowerCase() ?? '',
        activeClass: typeof active?.className === 'string' ? active.className : ''
    };
}

/** Types the text on the remote keyboard, one key per character. */
function typeText(rfb, text) {
    for (const ch of text.replace(/\r\n?/g, '\n')) {
        const keysym = ch === '\n' ? 0xff0d : ch === '\t' ? 0xff09 : keysyms.lookup(ch.codePointAt(0));
        rfb.sendKey(keysym, null);
    }
}

function runCommand(session, command, payload) {
    const { rfb } = session;
    switch (command) {
        case 'ctrl-alt-del':
            rfb.sendCtrlAltDel();
            return result(true, true);
        case 'focus':
            rfb.focus();
            return result(true, true);
        case 'paste-text': {
            const text = typeof payload === 'string' ? payload : payload?.text ?? '';
            if (!text || text.length > maxClipboardLength) {
                return result(true, false, text ? 'El texto supera el límite de 64 KiB.' : 'No hay texto para enviar.');
            }
            typeText(rfb, text);
            return result(true, true);
        }
        case 'view-mode': {
            const mode = typeof payload === 'string' ? payload : payload?.mode;
            rfb.scaleViewport = mode !== 'ActualSize';
            rfb.clipViewport = mode === 'ActualSize';
            return result(true, true);
        }
        default:
            return result(false, false, `La consola no admite el comando "${command}".`);
    }
}

export function sendCommand(host, command, payload) {
    const session = sessions.get(host);
    return session?.connected
        ? runCommand(session, command, payload)
        : result(false, false, 'La consola no está conectada.');
}

export async function pasteClipboard(host) {
    const session = sessions.get(host);
    if (!session?.connected) {
        return { ok: false, reason: 'no-session' };
    }
    if (!navigator.clipboard?.readText) {
        return { ok: false, reason: 'unsupported' };
    }

    let text;
    try {
        text = await navigator.clipboard.readText();
    } catch (e) {
        return { ok: false, reason: e?.name === 'NotAllowedError' ? 'denied' : 'unsupported' };
    }
    if (!text) {
        return { ok: false, reason: 'empty' };
    }
    if (text.length > maxClipboardLength) {
        return { ok: false, reason: 'too-large' };
    }

    typeText(session.rfb, text);
    return { ok: true };
}

export async function copyRemoteClipboard(host) {
    const session = sessions.get(host);
    if (!session?.connected) {
        return { ok: false, reason: 'not-connected' };
    }
    if (!session.remoteText) {
        return { ok: false, reason: 'empty' };
    }
    if (session.remoteText.length > maxClipboardLength) {
        return { ok: false, reason: 'too-large' };
    }
    if (!navigator.clipboard?.writeText) {
        return { ok: false, reason: 'unsupported' };
    }

    try {
        await navigator.clipboard.writeText(session.remoteText);
        return { ok: true };
    } catch (e) {
        return { ok: false, reason: e?.name === 'NotAllowedError' ? 'denied' : 'write-failed' };
    }
}

export function watchFullscreen(root, dotNetRef) {
    unwatchFullscreen(root);
    const handler = () => dotNetRef.invokeMethodAsync('NotifyFullscreenChanged', document.fullscreenElement === root)
        .catch(() => { });
    document.addEventListener('fullscreenchange', handler);
    fullscreenWatchers.set(root, handler);
}

export function unwatchFullscreen(root) {
    const handler = fullscreenWatchers.get(root);
    if (handler) {
        document.removeEventListener('fullscreenchange', handler);
        fullscreenWatchers.delete(root);
    }
}

export async function enterFullscreen(root) {
    await root.requestFullscreen();
}

export async function exitFullscreen() {
    if (document.fullscreenElement) {
        await document.exitFullscreen();
    }
}

export function openFilePicker(input) {
    input.click();
}

// --- NeoNoVncConsoleFrame: the console page in the iframe answers { type: 'neo-novnc-command' }
// messages with { type: 'neo-novnc-result', id, handled, ok, error }.

export async function toggleFullscreen(frame) {
    if (document.fullscreenElement) {
        await document.exitFullscreen();
        return true;
    }
    if (!frame?.requestFullscreen) {
        return false;
    }
    await frame.requestFullscreen();
    return true;
}

export function postMessageToFrame(frame, command, payload, origin) {
    if (!frame?.contentWindow) {
        return false;
    }
    frame.contentWindow.postMessage({ type: 'neo-novnc-command', command, payload }, origin);
    return true;
}

const replyTimeoutMs = 5000;
let nextMessageId = 0;

export function sendCommandAndWait(frame, command, payload, origin) {
    if (!frame?.contentWindow) {
        return Promise.resolve(result(false, false, 'El iframe de consola no está disponible.'));
    }

    const id = `neo-${++nextMessageId}`;
    return new Promise(resolve => {
        const finish = value => {
            clearTimeout(timer);
            window.removeEventListener('message', onMessage);
            resolve(value);
        };
        const onMessage = e => {
            const data = e.data;
            if (e.source === frame.contentWindow && e.origin === origin && data?.type === 'neo-novnc-result' && data.id === id) {
                finish(result(!!data.handled, !!data.ok, data.error ?? null));
            }
        };
        const timer = setTimeout(() => finish(result(false, false, 'La consola no respondió.')), replyTimeoutMs);
        window.addEventListener('message', onMessage);
        frame.contentWindow.postMessage({ type: 'neo-novnc-command', id, command, payload }, origin);
    });
}

export async function readClipboardText() {
    try {
        return { ok: true, text: await navigator.clipboard.readText(), error: null };
    } catch {
        return { ok: false, text: null, error: 'El navegador no permitió leer el portapapeles.' };
    }
}
