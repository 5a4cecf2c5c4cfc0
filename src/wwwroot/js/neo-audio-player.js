// NeoAudioPlayer: playback rate and seek lock for an <audio> element.
const locks = new WeakMap();

export function configure(audio, allowSeek, rate) {
    dispose(audio);
    audio.defaultPlaybackRate = rate;
    audio.playbackRate = rate;
    if (allowSeek) return;

    // With seeking not allowed, every seek is undone back to the last position reached by playing.
    let position = audio.currentTime;
    const handlers = {
        timeupdate: () => { if (!audio.seeking) position = audio.currentTime; },
        seeking: () => { if (Math.abs(audio.currentTime - position) > 0.01) audio.currentTime = position; },
        ended: () => { position = 0; }
    };
    for (const [name, handler] of Object.entries(handlers)) audio.addEventListener(name, handler);
    locks.set(audio, handlers);
}

export function setPlaybackRate(audio, rate) {
    audio.defaultPlaybackRate = rate;
    audio.playbackRate = rate;
}

export function dispose(audio) {
    const handlers = audio && locks.get(audio);
    if (!handlers) return;
    for (const [name, handler] of Object.entries(handlers)) audio.removeEventListener(name, handler);
    locks.delete(audio);
}
