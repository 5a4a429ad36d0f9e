// MongoDB server stand-in for the Licensing module's tests and example (there is no MongoDB server
// on these machines). It speaks the wire protocol on 127.0.0.1 at the port given as its first
// argument and keeps collections in memory: the handshake and the commands that the .NET driver
// sends for insert, find/getMore, replace, count (aggregate), createIndexes and session clean-up.
// Filters, sorting and aggregation run through mingo; unique indexes are enforced (error 11000).
import net from "node:net";
import { BSON, Long } from "bson";
import { Query, Aggregator } from "mingo";

const port = Number(process.argv[2] ?? process.env.MONGO_STAND_IN_PORT);
const OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
const collections = new Map(); // "db.coll" -> { docs: [], indexes: [{ name, keys, unique }] }
const cursors = new Map(); // id -> { ns, docs }
let nextCursorId = 1, nextRequestId = 1;

function collection(ns) {
  if (!collections.has(ns)) collections.set(ns, { docs: [], indexes: [{ name: "_id_", keys: ["_id"], unique: true }] });
  return collections.get(ns);
}

const hello = () => ({
  ismaster: true, isWritablePrimary: true, helloOk: true, maxBsonObjectSize: 16 * 1024 * 1024,
  maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000, localTime: new Date(),
  minWireVersion: 0, maxWireVersion: 21, ok: 1,
});

const valueAt = (doc, path) => path.split(".").reduce((v, key) => (v == null ? undefined : v[key]), doc) ?? null;
const sameKey = (a, b) => BSON.serialize({ v: a }).equals(BSON.serialize({ v: b }));

// The unique index that `doc` would break among the other documents, if any.
function duplicateIndex(coll, doc, except) {
  return coll.indexes.find(index => index.unique && coll.docs.some(other => other !== except &&
    index.keys.every(key => sameKey(valueAt(other, key), valueAt(doc, key)))));
}

function duplicateError(ns, index, doc, i) {
  const key = Object.fromEntries(index.keys.map(k => [k, valueAt(doc, k)]));
  return { index: i, code: 11000, errmsg: `E11000 duplicate key error collection: ${ns} index: ${index.name} dup key: ${JSON.stringify(key)}` };
}

function batch(ns, docs, size) {
  if (!size || docs.length <= size) return { docs, id: Long.fromNumber(0) };
  const id = nextCursorId++;
  cursors.set(id, { ns, docs: docs.slice(size) });
  return { docs: docs.slice(0, size), id: Long.fromNumber(id) };
}

const commands = {
  hello, ismaster: hello, isMaster: hello,
  ping: () => ({ ok: 1 }),
  buildInfo: () => ({ version: "7.0.0", versionArray: [7, 0, 0, 0], ok: 1 }),
  endSessions: () => ({ ok: 1 }),

  insert(cmd, db) {
    const ns = `${db}.${cmd.insert}`, coll = collection(ns);
    const writeErrors = [];
    let n = 0;
    for (const [i, doc] of (cmd.documents ?? []).entries()) {
      const index = duplicateIndex(coll, doc);
      if (index) { writeErrors.push(duplicateError(ns, index, doc, i)); if (cmd.ordered !== false) break; continue; }
      coll.docs.push(doc);
      n++;
    }
    return writeErrors.length ? { n, writeErrors, ok: 1 } : { n, ok: 1 };
  },

  update(cmd, db) {
    const ns = `${db}.${cmd.update}`, coll = collection(ns);
    const writeErrors = [];
    let n = 0, nModified = 0;
    for (const [i, { q, u }] of (cmd.updates ?? []).entries()) {
      if (Object.keys(u).some(k => k.startsWith("$"))) return { ok: 0, code: 9, errmsg: "only replacements are supported" };
      const current = new Query(q).find(coll.docs).all()[0];
      if (!current) continue;
      const replacement = { ...u, _id: current._id };
      const index = duplicateIndex(coll, replacement, current);
      if (index) { writeErrors.push(duplicateError(ns, index, replacement, i)); break; }
      coll.docs[coll.docs.indexOf(current)] = replacement;
      n++;
      nModified++;
    }
    return writeErrors.length ? { n, nModified, writeErrors, ok: 1 } : { n, nModified, ok: 1 };
  },

  find(cmd, db) {
    const ns = `${db}.${cmd.find}`;
    let cursor = new Query(cmd.filter ?? {}).find(collection(ns).docs);
    if (cmd.sort && Object.keys(cmd.sort).length) cursor = cursor.sort(cmd.sort);
    if (cmd.skip) cursor = cursor.skip(cmd.skip);
    if (cmd.limit) cursor = cursor.limit(Math.abs(cmd.limit));
    const { docs, id } = batch(ns, cursor.all(), cmd.batchSize);
    return { cursor: { firstBatch: docs, id, ns }, ok: 1 };
  },

  aggregate(cmd, db) {
    const ns = `${db}.${cmd.aggregate}`;
    const results = new Aggregator(cmd.pipeline ?? []).run(collection(ns).docs);
    const { docs, id } = batch(ns, results, cmd.cursor?.batchSize);
    return { cursor: { firstBatch: docs, id, ns }, ok: 1 };
  },

  getMore(cmd) {
    const id = Number(cmd.getMore), cursor = cursors.get(id);
    if (!cursor) return { ok: 0, code: 43, codeName: "CursorNotFound", errmsg: `cursor id ${id} not found` };
    cursors.delete(id);
    const { docs, id: nextId } = batch(cursor.ns, cursor.docs, cmd.batchSize);
    return { cursor: { nextBatch: docs, id: nextId, ns: cursor.ns }, ok: 1 };
  },

  killCursors(cmd) {
    for (const id of cmd.cursors ?? []) cursors.delete(Number(id));
    return { cursorsKilled: cmd.cursors ?? [], ok: 1 };
  },

  createIndexes(cmd, db) {
    const coll = collection(`${db}.${cmd.createIndexes}`), before = coll.indexes.length;
    for (const index of cmd.indexes ?? []) {
      if (!coll.indexes.some(i => i.name === index.name))
        coll.indexes.push({ name: index.name, keys: Object.keys(index.key), unique: !!index.unique });
    }
    return { numIndexesBefore: before, numIndexesAfter: coll.indexes.length, ok: 1 };
  },
};

function run(cmd) {
  const name = Object.keys(cmd)[0];
  const handler = commands[name];
  if (!handler) return { ok: 0, code: 59, codeName: "CommandNotFound", errmsg: `no such command: '${name}'` };
  return handler(cmd, cmd.$db ?? "admin");
}

function frame(responseTo, opCode, body) {
  const header = Buffer.alloc(16);
  header.writeInt32LE(16 + body.length, 0);
  header.writeInt32LE(nextRequestId++, 4);
  header.writeInt32LE(responseTo, 8);
  header.writeInt32LE(opCode, 12);
  return Buffer.concat([header, body]);
}

// One OP_MSG: flags, a kind-0 body and kind-1 document sequences, merged into one command.
function readMsg(body) {
  const flags = body.readUInt32LE(0);
  const end = body.length - (flags & 1 ? 4 : 0);
  let cmd = null, pos = 4;
  const sequences = {};
  while (pos < end) {
    const kind = body[pos++];
    if (kind === 0) {
      const size = body.readInt32LE(pos);
      cmd = BSON.deserialize(body.subarray(pos, pos + size));
      pos += size;
    } else {
      const size = body.readInt32LE(pos), stop = pos + size;
      const nameEnd = body.indexOf(0, pos + 4);
      const name = body.toString("utf8", pos + 4, nameEnd);
      const docs = (sequences[name] = []);
      for (let p = nameEnd + 1; p < stop; p += body.readInt32LE(p))
        docs.push(BSON.deserialize(body.subarray(p, p + body.readInt32LE(p))));
      pos = stop;
    }
  }
  return { cmd: { ...cmd, ...sequences }, moreToCome: (flags & 2) !== 0 };
}

function handle(socket, opCode, requestId, body) {
  if (opCode === OP_QUERY) {
    // The first handshake of a connection: flags, full collection name, skip, return, query.
    const nameEnd = body.indexOf(0, 4);
    const queryStart = nameEnd + 1 + 8;
    const query = BSON.deserialize(body.subarray(queryStart, queryStart + body.readInt32LE(queryStart)));
    const reply = BSON.serialize(run(query.$query ?? query));
    const head = Buffer.alloc(20);
    head.writeInt32LE(0, 0); // responseFlags
    head.writeBigInt64LE(0n, 4); // cursorID
    head.writeInt32LE(0, 12); // startingFrom
    head.writeInt32LE(1, 16); // numberReturned
    socket.write(frame(requestId, OP_REPLY, Buffer.concat([head, reply])));
  } else if (opCode === OP_MSG) {
    const { cmd, moreToCome } = readMsg(body);
    let reply;
    try { reply = run(cmd); } catch (error) { reply = { ok: 0, code: 1, errmsg: String(error?.message ?? error) }; }
    if (!moreToCome) socket.write(frame(requestId, OP_MSG, Buffer.concat([Buffer.alloc(5), BSON.serialize(reply)])));
  } else {
    socket.destroy();
  }
}

const server = net.createServer(socket => {
  let pending = Buffer.alloc(0);
  socket.on("data", chunk => {
    pending = Buffer.concat([pending, chunk]);
    while (pending.length >= 16 && pending.length >= pending.readInt32LE(0)) {
      const length = pending.readInt32LE(0);
      handle(socket, pending.readInt32LE(12), pending.readInt32LE(4), pending.subarray(16, length));
      pending = pending.subarray(length);
    }
  });
  socket.on("error", () => socket.destroy());
});

server.listen(port, "127.0.0.1", () => console.log(`mongo stand-in listening on 127.0.0.1:${server.address().port}`));
